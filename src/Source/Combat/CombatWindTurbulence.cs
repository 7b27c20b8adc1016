/*
 * Sways a particle system's local yaw and varies its gravity modifier and start speed, all scaled
 * by m_turbulence. Randomize picks new targets and re-schedules itself every 0.6 to 1.8 s. Update
 * blends from the values held at that moment toward those targets over 2 s, so a new target
 * usually arrives before the old one is reached and the motion stays continuous.
 */
using UnityEngine;

public class CombatWindTurbulence : MonoBehaviour
{

	// Non-serialized
	Quaternion m_originalRotation;
	Quaternion m_startRotation;
	Quaternion m_currentRotation;
	Quaternion m_targetRotation;
	float m_currentGM;
	float m_targetGM;
	float m_currentSS;
	float m_targetSS;
	float m_lerpStart;

	// Cached
	ParticleSystem m_ps;

	// Serialized private
	[SerializeField, Range(0, 10)]
	float m_turbulence = 1f;

	bool m_initialized;

	void Start()
	{
		m_ps = gameObject.GetComponent<ParticleSystem>();
		DebugUtils.Assert (m_ps != null, "no ps");

		DebugUtils.Assert(!gameObject.isStatic, "the snow particle system can't be static");

		m_originalRotation = transform.localRotation;
		m_startRotation = transform.localRotation;
		m_currentRotation = transform.localRotation;
		m_targetRotation = transform.localRotation;
		m_lerpStart = Time.time;

		// At a turbulence of 0.01 or below, Randomize never runs and Update leaves the system
		// untouched.
		if (m_turbulence > 0.01f)
		{
			Randomize();
			m_initialized = true;
		}

		if (SingletonMonoPersistent<GameApplication>.Instance.IsiPadPro)
		{
			m_ps.maxParticles = m_ps.maxParticles * 3;
			m_ps.emissionRate = m_ps.emissionRate * 3;
			m_ps.startSize = m_ps.startSize * 0.75f;
		}
	}

	protected void Update()
	{
		if (m_turbulence > 0.01f && m_initialized)
		{
			// Goes from 0 to 1 over 2 s and then stays at 1; for example, 0.5 s after Randomize it
			// is 0.25.
			float lerp = Mathf.Min(Time.time - m_lerpStart, 2) / 2;

			m_currentRotation = Quaternion.Lerp(m_startRotation, m_targetRotation, lerp);
			transform.localRotation = m_currentRotation;
			m_ps.gravityModifier = Mathf.Lerp(m_currentGM, m_targetGM, lerp);
			m_ps.startSpeed = Mathf.Lerp(m_currentSS, m_targetSS, lerp);
		}
	}

	protected void Randomize()
	{
		m_lerpStart = Time.time;
		m_startRotation = m_currentRotation;
		Vector3 eulerRot = m_originalRotation.eulerAngles;
		// The target comes from the original rotation, not the current one, so the sway stays
		// within ±10° times turbulence of it; at turbulence 2 that is ±20°.
		eulerRot.y = eulerRot.y + Random.Range(-10.0f, 10.0f) * m_turbulence;
		m_targetRotation = Quaternion.Euler(eulerRot);

		m_currentGM = m_ps.gravityModifier;
		m_targetGM = Random.Range(-0.3f, 0.3f) * m_turbulence;
		m_currentSS = m_ps.startSpeed;
		m_targetSS = Random.Range(1f, 2f) * m_turbulence;

		Invoke("Randomize", Random.Range(0.6f, 1.8f));
	}

}
