using UnityEngine;

/// <summary>
/// Main body colider of the car that produces a sphere
/// </summary>
public class CombatColliderMain : MonoBehaviour
{
	void Start ()
    {
        m_carAI = GetComponent<CarAIControl>();
        DebugUtils.Assert(m_carAI != null, "must have CarAIControl");
	}

    /// <summary>
    /// Forwards collisions to CarAIControl on this object. Nothing happens if that component is
    /// missing.
    /// </summary>
    void OnCollisionEnter(Collision col)
    {
        if (m_carAI != null)
            m_carAI.MyCollisionEnter(col);
    }

    private CarAIControl m_carAI;
}
