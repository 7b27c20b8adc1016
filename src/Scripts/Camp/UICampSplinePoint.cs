/*
 * Has no fields or logic. ExecuteInEditMode makes it run in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UICampSplinePoint : MonoBehaviour
{
    public UICampSplinePoint() {}
}
