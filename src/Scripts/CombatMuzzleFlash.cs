/*
 * Shows a brief light flash after each Play call. For m_duration seconds, the light's intensity is
 * its original value times an animation curve sampled over normalised time 0 to 1. On devices with
 * DevicePerfLevel below 4, Awake destroys the light, so Play and Update then do nothing.
 */
using UnityEngine;

public class CombatMuzzleFlash : MonoBehaviour
{
	[SerializeField]
	Light m_light = null;
	[SerializeField]
	AnimationCurve m_lightCurve = null;
	[SerializeField]
	float m_duration = 0.3f;

	bool m_playing = false;
	float m_startTime = 0;
	float m_originalIntensity = 0;

	void Awake()
	{
		if(m_light != null && SingletonMonoPersistent<GameApplication>.Instance.DevicePerfLevel < 4)
		{
			GameObject.Destroy(m_light);
			m_light = null;
		}

		if(m_light != null)
		{
			m_originalIntensity = m_light.intensity;
			m_light.enabled = false;
		}
	}

	void OnDisable()
	{
		// Cancels any flash in progress, so re-enabling the object does not resume a stale flash.
		m_playing = false;
		if(m_light != null)
		{
			m_light.enabled = false;
		}
	}

	public void Play()
	{
		if(m_light != null)
		{
			m_playing = true;
			m_startTime = Time.time;
		}
	}

	void Update()
	{
		if(m_playing && m_light != null && m_lightCurve != null)
		{
			if(Time.time > m_startTime + m_duration)
			{
				m_playing = false;
				m_light.enabled = false;
				return;
			}

			m_light.enabled = true;
			// Example: with a duration of 0.3, the curve is sampled at 0.5 when 0.15 s have passed
			// since Play.
			m_light.intensity = m_originalIntensity * m_lightCurve.Evaluate((Time.time - m_startTime)/m_duration);
		}
	}
}
