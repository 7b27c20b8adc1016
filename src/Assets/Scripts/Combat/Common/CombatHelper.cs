/*
 * Empty component marked ExecuteInEditMode; it has no fields or methods.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CombatHelper : MonoBehaviour
{
}
