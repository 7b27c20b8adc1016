/*
 * Draws a ring under a host unit while a plane's air strike is pending. Init keeps the component
 * only if the host is alive and has a renderer material and a TargetHelper, and destroys the
 * object otherwise. Each Update copies the host's rotation and position, and lifts the ring just
 * above the TargetHelper at twice the host's ring scale. It blinks while the plane is approaching,
 * then fades out over m_duration.
 */
using UnityEngine;

public class CombatAirStrikeTarget : MonoBehaviour
{
    Color m_color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    CombatUnit m_host;
    CombatPlane m_plane;
    float m_startTime;
    float m_duration = 1.0f;

    bool m_initalized;

	public void Init(CombatUnit host, CombatPlane plane)
	{
        m_host = host;
        m_plane = plane;
        m_startTime = Time.time;
        if ((host != null) && (GetComponent<Renderer>() != null) && (GetComponent<Renderer>().material != null) &&
            (m_host.TargetHelper != null) && (m_host.TargetHelper.gameObject != null) && (m_host.UnState == CombatUnit.UnitState.Alive))
        {
            m_initalized = true;
        }
        else
        {
            GameObject.Destroy(gameObject);
        }
    }

    protected void Update()
    {
        if (!m_initalized)
            return;

        transform.rotation = m_host.transform.rotation;

        Vector3 pos = m_host.transform.position;
        if (m_host.TargetHelper != null)
            pos.y = m_host.TargetHelper.gameObject.transform.position.y + 0.05f;
        transform.position = pos;

        transform.localScale = m_host.OriginalRingScale * 2f;

        if (m_plane.State == CombatPlane.PlaneState.Approaching)
        {
            // The ring blinks on a 0.4 s cycle, invisible for 0.2 s and then opaque. Resetting
            // m_startTime every approaching frame makes the fade start when the plane leaves that
            // state.
            m_color.a = (Time.time % 0.4f < 0.2f) ? 0.0f : 1.0f;
            m_startTime = Time.time;
        }
        else
        {
            float deltaTime = Time.time - m_startTime;
            // Example: with m_duration 1, 0.25 s after approach ends the alpha is 0.75.
            m_color.a = Mathf.Min(1.0f - deltaTime / m_duration, 1.0f);
            if ((deltaTime >= m_duration) || (m_host.UnState == CombatUnit.UnitState.Killed))
            {
                // The flag is cleared so any Update before Unity finishes the destroy returns
                // early.
                GameObject.Destroy(gameObject);
                m_initalized = false;
            }
        }

        GetComponent<Renderer>().material.color = m_color;
    }
};
