/*
 * Pooled machine-gun effect parented to a muzzle; it aims its particles at a target every frame
 * and deals at most one delayed hit. Init starts the particles after a random 0–0.1 s delay and
 * schedules Hit after 1 s unless the shot will miss. Update re-aims and returns the object to the
 * pool once the particles finish or the shooter is killed.
 */
using UnityEngine;

public class CombatMG : MonoBehaviour 
{
	private CombatUnit		m_unit;
	private ConfigWeapon	m_configWeapon;
	private CombatUnit		m_target;
	private int				m_poolID;
	private Vector3			m_targetPos;
	private Transform		m_muzzle;
	private bool			m_alive			= false;
	private ParticleSystem	m_ps			= null;
	private bool			m_willMiss;

	public void Init(CombatUnit unit, CombatUnit target, ConfigWeapon configWeapon, int poolID, Transform muzzle, bool willMiss)
	{
		m_unit = unit;
		m_configWeapon = configWeapon;
		m_target = target;
		m_poolID = poolID;
		m_muzzle = muzzle;
		m_willMiss = willMiss;
		m_alive = true;

		transform.parent = m_muzzle.transform;

		m_ps = GetComponentInChildren<ParticleSystem>();
		if ( m_ps != null )
		{
			m_ps.startDelay = UnityEngine.Random.Range( 0.0f, 0.1f );
			m_ps.Play();
		}

		if ( !m_willMiss ) // let players _see_ bullets miss
		{
			Invoke("Hit", 1.0f);
		}
	}

    protected void Update()
	{
		Vector3 randomError = Vector3.zero;
		if ( !m_alive )
		{
			return;
		}

		// Without an aimed shot, the aim jitters each frame within ±XZRandom on X and Z, and a
		// miss is raised 5 units so the bullets visibly pass over the target.
		if ( !m_unit.AimedShotEnabled )
		{
			randomError.x = UnityEngine.Random.Range( -m_configWeapon.XZRandom, m_configWeapon.XZRandom );
			randomError.z = UnityEngine.Random.Range( -m_configWeapon.XZRandom, m_configWeapon.XZRandom );
			if ( m_willMiss )
			{
				randomError.y = 5.0f;
			}
		}

		transform.LookAt( m_target.UnitCenter + randomError );

		// After release m_alive is false, so the early return stops further updates until the next
		// Init.
		if ( m_ps == null || !m_ps.IsAlive( true ) || m_unit.UnState == CombatUnit.UnitState.Killed )
		{
			if ( m_ps != null )
			{
				m_ps.Stop();
				m_ps.Clear();
			}
			ObjectPoolManager.Instance.ReleasePoolObject( m_poolID, gameObject );
			m_alive = false;
		}
    }

	protected void Hit()
	{
		if ( m_target.UnState == CombatUnit.UnitState.Alive )
		{
			m_target.Hit( m_configWeapon, m_unit.AimedShot, transform.forward, m_unit, m_unit.Enemy, false);
		}
	}
}
