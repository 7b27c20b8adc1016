using UnityEngine;
 
[ ExecuteInEditMode ]
public class CombatLocator : MonoBehaviour
{
}
