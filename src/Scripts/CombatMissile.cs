/*
 * Flies a pooled homing missile from launch to detonation. Init resets the per-flight state, sets
 * a climb point 5 units toward the target and 26 units up, and picks a random XZ offset for the
 * impact point. Update then steers toward the current aim point each frame and moves through
 * Boost, MidFlight and Terminal. When it gets close enough, runs past its range, or touches
 * something other than its owner, it deals area damage and hides its meshes. Release then runs a
 * second later to return the object to the pool.
 */
using UnityEngine;

public class CombatMissile : MonoBehaviour
{
	public enum MissilePhase
	{
		Boost,
		MidFlight,
		Terminal
	};

	[SerializeField]
	GameObject m_missileExplosion = null;
	[SerializeField]
	MeshRenderer m_glare = null;

	CombatUnit m_unit = null;
	ConfigWeapon m_configWeapon = null;
	CombatUnit m_target = null;
	float m_speed = 0.0f;
	int m_poolID = 0;
	Vector3 m_targetPos = Vector3.zero;
	MissilePhase m_phase = MissilePhase.Boost;
	float m_travelled = 0.0f;
	bool m_collided = false;
	Vector3 m_targetRandom = Vector3.zero;
	GameObject m_particleSystemGO = null;
	bool m_alive = false;
	MeshRenderer[] m_meshes = null;
	/// <summary>
	/// float.MinValue makes the first Update after spawning refresh the glare at once.
	/// </summary>
	float m_glareColorUpdateTime = float.MinValue;
	Color m_originalGlareColor;

	protected void Awake()
	{
		m_meshes = GetComponentsInChildren<MeshRenderer>();
		DebugUtils.DevAssert (m_meshes != null, "m_meshes");
		if (m_glare != null) {
			// Gives this missile its own material copy, so the alpha flicker in Update does not
			// change renderers that share the original.
			m_glare.material = new Material(m_glare.material);
			// The flicker always scales this saved colour, so repeated random factors never add up
			// over time.
			m_originalGlareColor = m_glare.material.GetColor("_TintColor");
		}
	}

	public void Init(CombatUnit unit, ConfigWeapon configWeapon, CombatUnit target, float speed, int poolID, bool willMiss)
	{
		m_unit = unit;
		m_configWeapon = configWeapon;
		m_target = target;
		m_speed = speed;
		m_poolID = poolID;
		m_phase = MissilePhase.Boost;
		m_travelled = 0.0f;
		m_collided = false;

		// The climb point lies 5 units along the direction to the target and is then raised 26
		// units. Example: missile at (0,0,0) and target centre at (100,0,0) give (5,26,0). Boost
		// ends once the missile rises above this height.
		m_targetPos = transform.position + (m_target.UnitCenter-transform.position).normalized * 5.0f;
		m_targetPos.y += 26.0f;

		// Drone targets, a missing owner or an aimed shot give no scatter, so the missile homes on
		// the exact centre.
		if(target.Type == UnitType.Drone || unit == null || unit.AimedShotEnabled)
		{
			m_targetRandom = Vector3.zero;
		}
		else
		{
			// Each XZ axis gets a value in [-XZRandom, XZRandom]. A forced miss triples it, so
			// XZRandom 2 allows up to ±6.
			m_targetRandom = new Vector3(Random.Range(-m_configWeapon.XZRandom, m_configWeapon.XZRandom), 0, Random.Range(-m_configWeapon.XZRandom, m_configWeapon.XZRandom));
			if(willMiss)
			{
				m_targetRandom *= 3;
			}
		}

		// The jet child is looked up once per instance and kept, so later reuses from the pool
		// skip the search.
		if(m_particleSystemGO == null)
		{
			Transform particlesT = Utilities.FindNamedChildObject(transform, UIPaths.ObjectMissleJet);
			DebugUtils.DevAssert(particlesT != null, "particles");
			if(particlesT != null)
			{
				m_particleSystemGO = particlesT.gameObject;
				Utilities.ConvertToDynamicObject(m_particleSystemGO);
			}
		}

		if(m_meshes != null)
		{
			// Shows the meshes again, because the previous detonation hid them.
			Utilities.SetMeshRenderersActive(m_meshes, true);
		}

		if(m_particleSystemGO != null)
		{
			m_particleSystemGO.SetActive(true);
			m_particleSystemGO.GetComponent<ParticleSystem>().Play();
		}

		// Update does nothing until this is set. Detonation clears it, so the missile stays put
		// during the one-second delay before Release.
		m_alive = true;
	}

	protected void Update()
	{
		if(!m_alive)
		{
			return;
		}

		if(m_glare != null)
		{
			// Refreshes the glare at most every 0.1 s, with its alpha scaled by a random 0.7 to
			// 1.3.
			if(Time.time > m_glareColorUpdateTime + 0.1f)
			{
				m_glare.material.SetColor("_TintColor", new Color(m_originalGlareColor.r,
				                                                  m_originalGlareColor.g,
				                                                  m_originalGlareColor.b,
				                                                  m_originalGlareColor.a * Random.Range(0.7f,1.3f)));
				m_glareColorUpdateTime = Time.time;
			}
		}

		Vector3 targetPos = m_targetPos;
		Vector3  targetDist = targetPos - transform.position;
		// Adds up to ±15 degrees of random jitter on each axis every frame, which makes the flight
		// wobble.
		Quaternion targetRot = Quaternion.LookRotation(targetDist) * Quaternion.Euler(Random.Range(-15.0f,15.0f), Random.Range(-15.0f,15.0f), Random.Range(-15.0f,15.0f));
		// A turn rate of 2 in MidFlight gives a wide arc. Boost and Terminal use 8, which turns
		// more sharply.
		transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, Time.deltaTime * (m_phase == MissilePhase.MidFlight ? 2.0f : 8.0f));

		// Translate works in local space, so the missile always moves along its own nose.
		Vector3 vel = Vector3.forward * m_speed * Time.deltaTime;
		m_travelled += vel.magnitude;
		transform.Translate(vel);

		if(m_particleSystemGO != null)
		{
			m_particleSystemGO.transform.position = transform.position;
			m_particleSystemGO.transform.rotation = transform.rotation;
			// The jet copies the missile's pose and is then turned 180 degrees so it points
			// backward.
			m_particleSystemGO.transform.Rotate(0,180,0);
		}

		// Measured to the aim point before this frame's updates below, so phase changes act on
		// last frame's aim.
		float distance = Vector3.Distance(transform.position, m_targetPos);
		// Range is the larger of the owner's attack range and the weapon's MaxDistance.
		// m_travelled only grows and m_collided is reset only in Init, so once this is true it
		// stays true until the missile detonates, which happens this same frame.
		bool reachedMax = m_travelled > Mathf.Max(m_unit.AttackRange, m_configWeapon.MaxDistance) || m_collided;
		if(reachedMax)
		{
			m_phase = MissilePhase.Terminal;
			m_targetPos = m_target.UnitCenter + m_targetRandom;
		}

		if(m_phase == MissilePhase.Boost)
		{
			// Boost ends as soon as the missile rises above the climb point. From then on it aims
			// at the target plus its offset.
			if(transform.position.y > m_targetPos.y)
			{
				m_phase = MissilePhase.MidFlight;
				m_targetPos = m_target.UnitCenter + m_targetRandom;
			}
		}
		else
		{
			// Keeps following a moving target only while farther than 7×HitDistance. With
			// HitDistance 2, tracking stops at 14 units and the aim point is frozen.
			if(distance > m_configWeapon.HitDistance * 7.0f)
			{
				m_targetPos = m_target.UnitCenter + m_targetRandom;
			}

			if(m_phase == MissilePhase.MidFlight)
			{
				if(distance < m_configWeapon.HitDistance * 7.0f)
				{
					m_phase = MissilePhase.Terminal;
				}
			}
			else
			{
				// Detonates inside HitDistance of the frozen aim point, or at once when the range
				// is used up or a contact was flagged.
				if(distance < m_configWeapon.HitDistance || reachedMax)
				{
					SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Hit, AudioID.HitMissile, 1.0f);

					// Damage is centred on the missile's own position, so a scattered missile
					// hurts whatever is near where it burst.
					CombatUnit.AreaDamage(m_configWeapon, transform.position, CombatDriverStats.GetWeaponHitForce(m_unit, m_configWeapon), m_configWeapon.HitArea, m_unit, false, m_unit.Enemy, false);

					if(m_missileExplosion != null)
					{
						Utilities.InstantiateDynamicObject(m_missileExplosion, transform.position);
					}

					if(m_meshes != null)
					{
						Utilities.SetMeshRenderersActive(m_meshes, false);
					}

					// m_alive is cleared below, so Update will not move or detonate again while
					// Release is pending.
					Invoke("Release", 1.0f);
					m_alive = false;
				}
			}
		}
	}

	protected void Release()
	{
		if(m_particleSystemGO != null)
		{
			// Clears the old particles so a reused missile does not show the previous flight's
			// exhaust.
			m_particleSystemGO.GetComponent<ParticleSystem>().Clear();
		}

		SingletonMono<ObjectPoolManager>.Instance.ReleasePoolObject(m_poolID, gameObject);
	}

	protected void OnTriggerEnter(Collider collider)
	{
		// Do not collide with owner units.
		if(collider.gameObject != m_unit.gameObject && collider.gameObject.transform != m_unit.BulletReflector)
		{
			// Only sets a flag. Update reads it through reachedMax and detonates on its next run.
			// The owner's BulletReflector is excluded as well.
			m_collided = true;
		}
	}
}
