/*
 * Holds its transform at a fixed world rotation, whatever its parent does. It converts the Euler
 * angles once in Awake and writes the rotation back in LateUpdate.
 */
using UnityEngine;

public class KeepRotation : MonoBehaviour
{
    [SerializeField]
    Vector3 m_rotation;

    Quaternion m_qrotation;

    void Awake()
    {
        // The angles are converted only once, so changing m_rotation after Awake has no effect.
        m_qrotation = Quaternion.Euler(m_rotation);
    }

    void LateUpdate()
    {
        // LateUpdate runs after every Update, so rotations applied earlier in the frame, such as
        // by a parent, are overwritten.
        transform.rotation = m_qrotation;
    }
}
