/*
 * Plays a pooled flame effect parented to a turret and deals timed damage to one target. Init
 * starts the particles and the light animation, then schedules the hits and the pool release with
 * Invoke. Update only ends the visual, stopping particles and detaching once the shooter changes
 * target, dies or the particles stop. The scheduled hits still run after that and check only the
 * target's state.
 */
using UnityEngine;

public class CombatFlame : MonoBehaviour
{
	[SerializeField] private Light m_light;
	private CombatUnit		m_unit;
	private ConfigWeapon	m_configWeapon;
	private CombatUnit		m_target;
	private int				m_poolID;
	private Vector3			m_targetPos;
	private Transform		m_turret;
	private bool			m_alive = false;
	private ParticleSystem	m_ps = null;

	public void Init(CombatUnit unit, CombatUnit target, ConfigWeapon configWeapon, int poolID, Transform turret)
	{
		m_unit = unit;
		m_configWeapon = configWeapon;
		m_target = target;
		m_poolID = poolID;
		m_turret = turret;
		m_alive = true;

		transform.parent = m_turret.transform;

		m_ps = GetComponentInChildren<ParticleSystem>();
		DebugUtils.DevAssert(m_ps != null, "m_ps");
		if ( m_ps != null )
		{
			m_ps.Play();
		}

		DebugUtils.DevAssert(m_light != null, "m_light");
		if ( m_light != null )
		{
			Animation anim = m_light.GetComponent<Animation>();
			anim.Rewind();
			anim.Play();
		}

		// Five hits land at 1, 1.5, 2.5, 3.5 and 4.5 s, and the object returns to the pool at 15
		// s.
		Invoke("Hit1", 1);
		Invoke("Hit2", 1.5f);
		Invoke("Hit2", 2.5f);
		Invoke("Hit2", 3.5f);
		Invoke("Hit2", 4.5f);
		Invoke("ReleaseFlame", 15);


	}

	protected void Update()
	{
		if ( m_alive )
		{
			if ( m_unit.WeaponTarget != m_target || m_ps == null || !m_ps.isPlaying || m_unit.UnState == CombatUnit.UnitState.Killed )
			{
				// Clearing the parent makes this block run only once per flame, even though the
				// condition stays true.
				if ( transform.parent != null )
				{
					if ( m_ps != null )
					{
						m_ps.Stop();
					}
					transform.parent = null;
				}
			}
		}
	}

	protected void Hit1()
	{
		if ( m_target.UnState == CombatUnit.UnitState.Alive )
		{
			// Drones take the damage but get no attached fire effect; the fire spawns 5 units
			// above the target centre and is tracked in ParentedEffects.
			if ( m_target.Type != UnitType.Drone )
			{
				GameObject particle = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFAB_PARTICLES + UIPaths.ParticlesFire, new Vector3(m_target.UnitCenter.x, m_target.UnitCenter.y + 5, m_target.UnitCenter.z), Quaternion.identity);
				particle.transform.parent = m_target.transform;
				m_target.ParentedEffects.Add(particle);
			}
			m_target.Hit(m_configWeapon, m_unit.AimedShot, Vector3.zero, m_unit, m_unit.Enemy, false);
		}
	}

	protected void Hit2()
	{
		if ( m_target.UnState == CombatUnit.UnitState.Alive )
		{
			m_target.Hit(m_configWeapon, m_unit.AimedShot, Vector3.zero, m_unit, m_unit.Enemy, false);
		}
	}

	protected void ReleaseFlame()
	{
		if ( m_ps != null )
		{
			m_ps.Clear();
		}

		ObjectPoolManager.Instance.ReleasePoolObject(m_poolID, gameObject);
		// With m_alive false, Update ignores this pooled instance until the next Init.
		m_alive = false;
	}
}
