/*
 * Empty component with no fields or behavior of its own.
 */
using UnityEngine;

public class UIMissionsContent : MonoBehaviour
{
    public UIMissionsContent()
    {
    }
}
