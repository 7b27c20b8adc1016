/*
 * Exposes an inspector-assigned Text through Level, and on Start asserts that it was assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICampVehicleLevel : MonoBehaviour
{
    [SerializeField]
    Text m_level;
    public Text Level { get { return m_level; } }

	void Start ()
    {
        DebugUtils.Assert(m_level != null, "m_level");
    }
}
