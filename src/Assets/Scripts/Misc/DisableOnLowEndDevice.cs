/*
 * Deactivates its GameObject once, in Start, when the device's performance level is below
 * m_minPerfLevel.
 */
using UnityEngine;

public class DisableOnLowEndDevice : MonoBehaviour
{
    /// <summary>
    /// The default of int.MaxValue deactivates the object on any device whose level is below that
    /// value.
    /// </summary>
    [SerializeField]
    int m_minPerfLevel = int.MaxValue;
    void Start()
    {
        // If GameApplication has not been created yet, the check is skipped and the object stays
        // active.
        if (SingletonMonoPersistent<GameApplication>.Created && SingletonMonoPersistent<GameApplication>.Instance.DevicePerfLevel < m_minPerfLevel)
        {
            gameObject.SetActive(false);
        }
    }
}
