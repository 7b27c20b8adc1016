/*
 * Destroys a particle effect's GameObject, either once a timer runs out or once every particle,
 * including those of child systems, has died. A coroutine checks every half second. In "nice kill"
 * mode the timer only stops emission, and the object is destroyed after the remaining particles
 * fade out.
 */
using UnityEngine;
using System.Collections;

[RequireComponent (typeof (ParticleSystem))]
public class AutoDestroyPS : MonoBehaviour
{
	[SerializeField]
	private bool 	m_useTimer;
	[SerializeField]
	private float 	m_time;
	[SerializeField]
	private bool 	m_niceKill;
	private float 	m_destroyTime;

	//--------------------------------
	public float DestructTime
	{
		set
		{
			m_time = value;
			// Setting the time restarts the countdown from the current Time.time.
			m_destroyTime = (Time.time + m_time);
		}
	}
	
	//--------------------------------
	void OnEnable()
	{
		StartCoroutine("AutoDestroy");
		// Setting the deadline after StartCoroutine still works, because the coroutine's first
		// check comes after the 0.5 second wait.
		m_destroyTime = (Time.time + m_time);
	}

	//--------------------------------
	IEnumerator AutoDestroy()
	{
		while(true)
		{
			yield return new WaitForSeconds(0.5f);

			if((m_useTimer && Time.time > m_destroyTime) || (!m_useTimer && !GetComponent<ParticleSystem>().IsAlive(true)) )
			{
				// With m_niceKill and m_useTimer both on, the first expiry stops emission and
				// switches to the particle-alive check. For example, with m_time at 3, emission
				// stops at the first check after 3 seconds, and the object is destroyed at the
				// first check after the last particle dies.
				if (m_niceKill && m_useTimer)
				{
					m_useTimer = false;
					GetComponent<ParticleSystem>().enableEmission = false;
				}
				else
				{
					Destroy (gameObject);
					break;
				}
			}
		}
	}
}
