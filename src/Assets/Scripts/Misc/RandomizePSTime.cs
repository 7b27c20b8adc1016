/*
 * Starts the particle system on this GameObject at a random point within its duration, once, in
 * Start, so identical systems do not run in step.
 */
using UnityEngine;

public class RandomizePSTime : MonoBehaviour
{
    [SerializeField]
    float m_low;
    [SerializeField]
    float m_high = 1.0f;

    [SerializeField]
    bool m_randomTime;

    void Start()
    {
        ParticleSystem ps = GetComponent<ParticleSystem>();
        if (ps != null)
        {
            if (m_randomTime)
            {
                // In random mode the whole duration is used. Otherwise the fraction comes from
                // [m_low, m_high], for example a duration of 4 with a range of 0.25 to 0.5 gives a
                // start time of 1 to 2 seconds.
                ps.time = ps.duration * Random.Range(0.0f, 1.0f);
            }
            else
            {
                ps.time = ps.duration * Random.Range(m_low, m_high);
            }

        }
    }
}
