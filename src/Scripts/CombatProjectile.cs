/*
 * Moves a pooled projectile in a straight line and applies its hit. Init decides hit or miss,
 * picks an aim point at the target centre with optional scatter, and faces it. Update flies
 * forward until the projectile passes the aim point, touches the target, or comes within
 * HitDistance when it has no m_projectile child. It then applies the hit, hides the visuals, and
 * after the trail's lifetime TrailWait returns it to the pool.
 */
using UnityEngine;

public class CombatProjectile : MonoBehaviour, ObjectPoolIF
{
	[SerializeField]
	GameObject m_projectile = null;

	CombatUnit m_unit = null;
	ConfigWeapon m_configWeapon = null;
	CombatUnit m_target = null;
	float m_speed = 0;
	int m_poolID = 0;
	float m_prevDist = 0.0f;

	Vector3 m_targetPos = Vector3.zero;

	TrailRenderer m_trailRenderer = null;
	MeshRenderer m_meshRenderer = null;
	bool m_alive = false;
	bool m_collided = false;
	bool m_miss = false;
	float m_missTime = 0.0f;

	public void Init(CombatUnit unit, ConfigWeapon configWeapon, CombatUnit target, float speed, int poolID, bool willMiss)
	{
		m_unit = unit;
		m_configWeapon = configWeapon;
		m_target = target;
		m_speed = speed;
		m_poolID = poolID;
		m_trailRenderer = GetComponent<TrailRenderer>();
		m_meshRenderer = GetComponent<MeshRenderer>();

		// float.MaxValue stops the first frame from counting as moving away.
		m_prevDist = float.MaxValue;

		m_miss = !m_target.WillItHitUnit(m_configWeapon, m_unit.AimedShot, m_unit);

		if(willMiss)
		{
			m_miss = true;
		}

		Vector3 randomShift = Vector3.zero;
		if(!unit.AimedShotEnabled)
		{
			randomShift.x += Random.Range(-m_configWeapon.XZRandom, m_configWeapon.XZRandom);
			randomShift.z += Random.Range(-m_configWeapon.XZRandom, m_configWeapon.XZRandom);
		}

		// A miss scales the scatter by 5 and lifts the aim 5 units. With XZRandom 1, that is up to
		// ±5 sideways plus 5 up. An aimed shot has no scatter, so its miss is only raised.
		if(m_miss)
		{
			randomShift *= 5.0f;
			randomShift.y += 5.0f;

			m_missTime = Time.time;
		}

		m_targetPos = m_target.UnitCenter + randomShift;
		transform.LookAt(m_targetPos);

		if(m_meshRenderer != null)
		{
			m_meshRenderer.enabled = true;
		}

		if(m_projectile != null)
		{
			m_projectile.SetActive(true);
		}
		
		m_alive = true;
		m_collided = false;
	}

	protected void Update()
	{
		if(!m_alive)
		{
			return;
		}

		// TrailWait stores the trail time negated. The first Update after reuse makes it positive
		// again.
		if(m_trailRenderer != null && m_trailRenderer.time < 0)
		{
			m_trailRenderer.time = -m_trailRenderer.time;
		}

		transform.Translate(Vector3.forward * m_speed * Time.deltaTime);

		float dist = Vector3.Distance(transform.position, m_targetPos);

		// A rising distance means the projectile has overshot its aim point.
		if(dist > m_prevDist || m_collided || (m_projectile == null && dist < m_configWeapon.HitDistance))
		{
			// m_missTime is refreshed on every approaching frame, so a miss flies on for 0.5 s
			// past the end condition before it stops.
			if(!m_miss || Time.time > m_missTime + 0.5f)
			{
				if(!m_miss)
				{
					m_target.Hit(m_configWeapon, m_unit.AimedShot, transform.forward, m_unit, m_unit.Enemy, true);
					// Cannons also stun the target, using Opt0.
					if(m_configWeapon.Type == WeaponType.Cannon)
					{
						m_target.Stun(m_configWeapon.Opt0);
					}
				}

				// Waits for the trail to fade before returning to the pool. Without a trail, it
				// waits 0.1 s.
				float waitTime = 0.1f;
				if(m_trailRenderer != null)
				{
					waitTime = m_trailRenderer.time;
				}
	
				m_alive = false;
				if(m_meshRenderer != null)
				{
					m_meshRenderer.enabled = false;
				}

				if(m_projectile != null)
				{
					m_projectile.SetActive(false);
				}

				Invoke("TrailWait", waitTime);
			}
		}
		else
		{
			m_missTime = Time.time;
		}

		m_prevDist = dist;
	}

	protected void TrailWait()
	{
		if(m_trailRenderer != null)
		{
			m_trailRenderer.time = -m_trailRenderer.time;
		}

		SingletonMono<ObjectPoolManager>.Instance.ReleasePoolObject(m_poolID, gameObject);
	}

	protected void OnTriggerEnter(Collider collider)
	{
		if(m_alive && m_projectile != null)
		{
			// Counts as a target hit when there is no target, the collider is the target's main
			// collider, or it is a direct child of the target. Sparks appear at the closest bounds
			// point, turned to face back.
			if(m_target == null || 
			   collider == m_target.MainCollider ||
			   (collider.gameObject != null && collider.gameObject.transform.parent == m_target.transform))
			{
				GameObject hitPE = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFAB_PARTICLES + UIPaths.ParticlesSparks, collider.ClosestPointOnBounds(transform.position), transform.rotation);
				hitPE.transform.Rotate(0,180,0);

				m_collided = true;
			}
		}
	}

	/// <summary>
	/// Empty. All per-use setup happens in Init.
	/// </summary>
	public void Initialize()
	{

	}
}
