/*
 * A pooled projectile that flies toward a target point, decides when it has landed, and then
 * applies an effect chosen by its shell type. Init stores the per-shot state and sets the starting
 * velocity. Update moves the shell only after Init succeeds, because m_alive stays false until
 * then. OnTriggerEnter and OnCollisionEnter can stop the movement by setting m_collided and
 * recording m_touchdownPos. After impact, timed Invoke calls (Hit, MolotovHit1/2,
 * MolotovBombHit1/2) deal damage over several seconds and share m_unitsBeingDamaged. Of the impact
 * branches, only the default one schedules Release to return the object to its pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombatArtilleryShell : MonoBehaviour
{
	public enum ArtilleryShellType
	{
		Regular,
		ArtilleryStrike,
		GasCanister,
		ScatterMines,
		Bomb,
		BombMolotov,
		Molotov
	}

	[SerializeField]
	private GameObject m_artilleryShellExplosion;

	private CombatUnit m_unit;

	private ConfigWeapon m_configWeapon;

	private float m_speed;

	private ConfigConsts m_consts;

	private int m_poolID;

	private ArtilleryShellType m_shellType;

	private ConfigAbility m_configAbility;

	private bool m_enemyAttacker;

	private CombatUnit m_target;

	private Vector3 m_targetPos;

	private GameObject m_particleSystemGO;

	private ParticleSystem m_particleSystem;

	private bool m_collided;

	private Vector3 m_velocity;

	private Vector3 m_gravity;

	private Vector3 m_spinForce;

	private Vector3 m_spinAmount;

	private float m_drag;

	private bool m_alive;

	private Vector3 m_touchdownPos;

	private MeshRenderer[] m_meshes;

	/// <summary>
	/// A value of -1 means the scatter-mine pool has not been looked up yet. Init fetches it once
	/// for ScatterMines shells, and the value is kept when the pooled object is reused.
	/// </summary>
	private int m_combatScatterMineID = -1;

	/// <summary>
	/// Holds the units gathered by Hit or MolotovBombHit1 so that later ticks damage them again.
	/// Init replaces the list on every launch, so units from an earlier flight do not carry over.
	/// </summary>
	private List<CombatUnit> m_unitsBeingDamaged;

	protected void Awake()
	{
		m_meshes = GetComponentsInChildren<MeshRenderer>();
		DebugUtils.DevAssert(m_meshes != null, "m_meshes");
	}

	/// <summary>
	/// Returns false if SearchTrajectory finds no path; in that case the object has already gone
	/// back to the pool and the caller must not use it. The velocity argument is used only by Bomb
	/// and BombMolotov shells.
	/// </summary>
	public bool Init(CombatUnit unit, ConfigWeapon configWeapon, CombatUnit target, Vector3 targetPos, float speed, Vector3 velocity, int poolID, ArtilleryShellType shellType, ConfigAbility configAbility, bool willMiss, bool enemyAttacker)
	{
		m_unit = unit;
		m_configWeapon = configWeapon;
		m_speed = speed;
		m_poolID = poolID;
		m_shellType = shellType;
		m_configAbility = configAbility;
		m_enemyAttacker = enemyAttacker;
		m_target = target;
		m_targetPos = targetPos;
		m_collided = false;
		m_drag = 0f;
		// These three types tumble in Update instead of facing their velocity. OnCollisionEnter
		// gives the GasCanister a Rigidbody bounce.
		if (m_shellType == ArtilleryShellType.GasCanister || m_shellType == ArtilleryShellType.ScatterMines || m_shellType == ArtilleryShellType.Molotov)
		{
			DebugUtils.DevAssert(GetComponent<Rigidbody>() != null, "no rigidbody");
		}
		switch (m_shellType)
		{
		// Regular, GasCanister, ScatterMines and Molotov shells come here and fly a ballistic arc
		// from SearchTrajectory under Physics.gravity.
		default:
		{
			Vector3 targetTrajectory = Vector3.zero;
			float timeRequired = 0f;
			// Without an aimed shot the target point is moved at random on X and Z. For example,
			// XZRandom 2 gives offsets in [-2, 2] on each axis, or [-6, 6] when willMiss is set.
			if (m_unit == null || !m_unit.AimedShotEnabled)
			{
				Vector3 vector = Vector3.zero;
				vector.x = UnityEngine.Random.Range(0f - m_configWeapon.XZRandom, m_configWeapon.XZRandom);
				vector.z = UnityEngine.Random.Range(0f - m_configWeapon.XZRandom, m_configWeapon.XZRandom);
				if (willMiss)
				{
					vector *= 3f;
				}
				m_targetPos += vector;
			}
			if (!Utilities.SearchTrajectory(m_unit, base.transform, m_speed, m_configWeapon.Opt0, m_target, m_targetPos, out targetTrajectory, out timeRequired))
			{
				SingletonMono<ObjectPoolManager>.Instance.ReleasePoolObject(m_poolID, base.gameObject);
				return false;
			}
			m_velocity = targetTrajectory;
			m_gravity = Physics.gravity;
			break;
		}
		// Bombs start with the caller's velocity. Their 0.75 drag slows only horizontal motion in
		// Update.
		case ArtilleryShellType.BombMolotov:
		case ArtilleryShellType.Bomb:
			m_velocity = velocity;
			m_gravity = Physics.gravity;
			m_drag = 0.75f;
			break;
		// Flies straight with no gravity at a constant m_speed, toward a point moved up to 3 units
		// on X and Z.
		case ArtilleryShellType.ArtilleryStrike:
		{
			m_targetPos.x += UnityEngine.Random.Range(-3f, 3f);
			m_targetPos.z += UnityEngine.Random.Range(-3f, 3f);
			Vector3 v = m_targetPos - base.transform.position;
			m_velocity = v.normalized * m_speed;
			m_gravity = Vector3.zero;
			break;
		}
		}
		if (m_shellType == ArtilleryShellType.ScatterMines && m_combatScatterMineID == -1)
		{
			m_combatScatterMineID = SingletonMono<ObjectPoolManager>.Instance.GetPoolID(null, UIPaths.COMBAT_PREFAB_WEAPONS + UIPaths.PrefabCombatScatterMine);
		}
		// The trail is looked up only once per instance and kept through pool reuse, so its
		// emission rate is tripled only once.
		if (m_particleSystemGO == null)
		{
			Transform transform = Utilities.FindNamedChildObject(base.transform, UIPaths.ObjectParticleTrail);
			if (transform != null)
			{
				m_particleSystemGO = transform.gameObject;
				m_particleSystem = m_particleSystemGO.GetComponent<ParticleSystem>();
				m_particleSystem.emissionRate *= 3f;
				Utilities.ConvertToDynamicObject(m_particleSystemGO);
			}
		}
		m_particleSystemGO.SetActive(true);
		m_particleSystem.Play();
		// Picks a random spin axis. m_spinAmount grows each frame in Update, so the tumble gets
		// faster during flight.
		m_spinForce = UnityEngine.Random.onUnitSphere;
		m_spinAmount = Vector3.zero;
		m_unitsBeingDamaged = new List<CombatUnit>();
		if (m_meshes != null)
		{
			Utilities.SetMeshRenderersActive(m_meshes, true);
		}
		m_alive = true;
		return true;
	}

	protected void Update()
	{
		// The value from the physics callbacks is copied first, so a contact from the last physics
		// step is handled here together with the height and distance checks.
		bool collided = m_collided;
		if (!m_alive)
		{
			return;
		}
		// Once m_collided is set, the shell stops moving and m_touchdownPos keeps the contact
		// point.
		if (!m_collided)
		{
			base.transform.position += m_velocity * Time.deltaTime;
			m_velocity += m_gravity * Time.deltaTime;
			// Drag scales only X and Z; Y keeps its gravity-driven speed. For example, with drag
			// 0.75 and deltaTime 0.02, the horizontal speed is multiplied by 0.985 each frame.
			if (m_drag != 0f)
			{
				Vector3 vector = m_velocity * (1f - m_drag * Time.deltaTime);
				vector.y = m_velocity.y;
				m_velocity = vector;
			}
			if (m_shellType == ArtilleryShellType.GasCanister || m_shellType == ArtilleryShellType.ScatterMines || m_shellType == ArtilleryShellType.Molotov)
			{
				base.transform.Rotate(m_spinAmount);
				m_spinAmount += m_spinForce * Time.deltaTime;
			}
			else
			{
				base.transform.forward = m_velocity;
			}
			m_touchdownPos = base.transform.position;
		}
		m_particleSystemGO.transform.position = base.transform.position;
		// Straight-flying and bomb shells land within 3 units above the terrain, and only once
		// they are below MapHighPoint. The other types land within HitDistance of the target point
		// or within 1 unit of the ground.
		if (m_shellType == ArtilleryShellType.ArtilleryStrike || m_shellType == ArtilleryShellType.Bomb || m_shellType == ArtilleryShellType.BombMolotov)
		{
			if (base.transform.position.y < SingletonMono<CombatTerrainRaycast>.Instance.MapHighPoint && base.transform.position.y - SingletonMono<CombatTerrainRaycast>.Instance.GetHeight(base.transform.position) < 3f)
			{
				collided = true;
			}
		}
		else
		{
			float num = Vector3.Distance(base.transform.position, m_targetPos);
			if (num < m_configWeapon.HitDistance)
			{
				collided = true;
			}
			if (base.transform.position.y - SingletonMono<CombatTerrainRaycast>.Instance.GetHeight(base.transform.position) < 1f)
			{
				collided = true;
			}
		}
		if (collided)
		{
			// Effects are placed at the touchdown point. For gas the point is 3 units higher; for
			// every other type it is set 0.7 above the terrain height.
			Vector3 position = m_touchdownPos;
			if (m_shellType == ArtilleryShellType.GasCanister)
			{
				position.y += 3f;
			}
			else
			{
				position.y = SingletonMono<CombatTerrainRaycast>.Instance.GetHeight(position) + 0.7f;
			}
			if (m_artilleryShellExplosion != null)
			{
				Utilities.InstantiateDynamicObject(m_artilleryShellExplosion, position);
			}
			m_particleSystemGO.GetComponent<ParticleSystem>().Stop();
			SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Hit, AudioID.HitArtillery);
			// BombMolotov gathers units at once, then deals 4 ticks 1 s apart, starting 0.5–1.5 s
			// after impact. GasCanister calls Hit 5 times, every 1.5 s from 1 s. Molotov hits its
			// target at once and 4 more times about 1.1 s apart.
			switch (m_shellType)
			{
			case ArtilleryShellType.BombMolotov:
			{
				if (m_meshes != null)
				{
					Utilities.SetMeshRenderersActive(m_meshes, false);
				}
				MolotovBombHit1();
				float num2 = UnityEngine.Random.Range(0.5f, 1.5f);
				Invoke("MolotovBombHit2", num2);
				Invoke("MolotovBombHit2", num2 + 1f);
				Invoke("MolotovBombHit2", num2 + 2f);
				Invoke("MolotovBombHit2", num2 + 3f);
				break;
			}
			case ArtilleryShellType.GasCanister:
				if (m_meshes != null)
				{
					Utilities.SetMeshRenderersActive(m_meshes, false);
				}
				Invoke("Hit", 1f);
				Invoke("Hit", 2.5f);
				Invoke("Hit", 4f);
				Invoke("Hit", 5.5f);
				Invoke("Hit", 7f);
				break;
			case ArtilleryShellType.Molotov:
				if (m_meshes != null)
				{
					Utilities.SetMeshRenderersActive(m_meshes, false);
				}
				Invoke("MolotovHit1", 0f);
				Invoke("MolotovHit2", 1.2f);
				Invoke("MolotovHit2", 2.3f);
				Invoke("MolotovHit2", 3.4f);
				Invoke("MolotovHit2", 4.5f);
				break;
			default:
				if (m_shellType == ArtilleryShellType.ScatterMines)
				{
					// Spawns RateOfFire mines around the shell. Each mine is pushed away from a
					// point behind the shell along its velocity.
					for (int i = 0; i < m_configAbility.RateOfFire; i++)
					{
						GameObject poolObject = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(m_combatScatterMineID);
						poolObject.transform.position = base.transform.position + UnityEngine.Random.insideUnitSphere * ConfigConsts.Inst.ScatterMinesExpPosRand;
						poolObject.GetComponent<CombatMine>().Init(m_combatScatterMineID, m_configAbility, -1f, -1f, m_enemyAttacker, false);
						poolObject.GetComponent<CombatMine>().Enemy = m_enemyAttacker;
						Rigidbody component = poolObject.GetComponent<Rigidbody>();
						if (component != null)
						{
							component.AddExplosionForce(ConfigConsts.Inst.ScatterMinesExpForce, base.transform.position - m_velocity * ConfigConsts.Inst.ScatterMinesExpPos, ConfigConsts.Inst.ScatterMinesExpRadius);
						}
					}
				}
				else
				{
					bool detonate = false;
					// Instant area damage at the touchdown point with the unit's weapon hit force,
					// passing detonate as false.
					CombatUnit.AreaDamage(m_configWeapon, m_touchdownPos, CombatDriverStats.GetWeaponHitForce(m_unit, m_configWeapon), m_configWeapon.HitArea, m_unit, detonate, m_enemyAttacker);
				}
				if (m_meshes != null)
				{
					Utilities.SetMeshRenderersActive(m_meshes, false);
				}
				Invoke("Release", 1f);
				break;
			}
			// Stops Update from running again. Invokes already scheduled still fire.
			m_alive = false;
		}
	}

	protected void OnTriggerEnter(Collider collider)
	{
		// Contacts with the firing unit or its BulletReflector are ignored. When there is no
		// firing unit, any contact counts.
		if (!m_collided && (m_unit == null || (!(collider.gameObject == m_unit.gameObject) && !(collider.gameObject.transform == m_unit.BulletReflector))))
		{
			m_touchdownPos = base.transform.position;
			m_collided = true;
		}
	}

	public void OnCollisionEnter(Collision collision)
	{
		if (!m_collided && (m_unit == null || (!(collision.gameObject == m_unit.gameObject) && !(collision.gameObject.transform == m_unit.BulletReflector))))
		{
			m_touchdownPos = base.transform.position;
			m_collided = true;
			// A gas canister bounces: its Rigidbody gets gravity, the velocity reflected off the
			// contact normal plus random horizontal jitter, and drag 0.3. Update no longer moves
			// it by hand.
			if (m_shellType == ArtilleryShellType.GasCanister)
			{
				Rigidbody component = GetComponent<Rigidbody>();
				if (component != null)
				{
					component.useGravity = true;
					component.velocity = Vector3.Reflect(m_velocity, collision.contacts[0].normal) + UnityEngine.Random.insideUnitSphere.x0z();
					component.drag = 0.3f;
				}
			}
		}
	}

	/// <summary>
	/// Each tick adds living, non-Defence opponents inside EffectArea (distance on X and Z) that
	/// are not already listed. It then damages every listed unit that is still alive, so a unit
	/// stays affected after leaving the area and is never added twice.
	/// </summary>
	protected void Hit()
	{
		List<CombatUnit> list = new List<CombatUnit>();
		// An enemy attacker hits friendly units; otherwise enemy units are hit.
		List<CombatUnit> list2 = (!m_enemyAttacker) ? SingletonMono<CombatUnitManager>.Instance.EnemyUnits : SingletonMono<CombatUnitManager>.Instance.FriendlyUnits;
		foreach (CombatUnit item in list2)
		{
			if (m_touchdownPos.XZDistance(item.transform.position) < m_configAbility.EffectArea && item.UnState == CombatUnit.UnitState.Alive && item.ConfigVehicle.Class != VehicleClass.Defence && !m_unitsBeingDamaged.Contains(item))
			{
				list.Add(item);
			}
		}
		m_unitsBeingDamaged.AddRange(list);
		foreach (CombatUnit unitsBeingDamaged in m_unitsBeingDamaged)
		{
			if (unitsBeingDamaged.UnState == CombatUnit.UnitState.Alive)
			{
				unitsBeingDamaged.SimpleDamage(m_configAbility.Effect);
			}
		}
	}

	/// <summary>
	/// Damages only the direct target and attaches fire particles 5 units above its center,
	/// parented to the target so they move with it.
	/// </summary>
	protected void MolotovHit1()
	{
		if (m_target.UnState == CombatUnit.UnitState.Alive)
		{
			m_target.SimpleDamage(CombatDriverStats.GetWeaponHitForce(m_unit, m_configWeapon));
			GameObject obj = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFAB_PARTICLES + UIPaths.ParticlesInstantFire, new Vector3(m_target.UnitCenter.x, m_target.UnitCenter.y + 5f, m_target.UnitCenter.z), Quaternion.identity);
			obj.transform.parent = m_target.transform;
		}
	}

	protected void MolotovHit2()
	{
		if (m_target.UnState == CombatUnit.UnitState.Alive)
		{
			m_target.SimpleDamage(CombatDriverStats.GetWeaponHitForce(m_unit, m_configWeapon));
		}
	}

	/// <summary>
	/// Spawns fire with a random roll and records the opponents inside HitArea. Later
	/// MolotovBombHit2 ticks damage only these recorded units, so no new units join.
	/// </summary>
	protected void MolotovBombHit1()
	{
		GameObject gameObject = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFAB_PARTICLES + UIPaths.ParticlesInstantFire, base.transform.position, Quaternion.identity);
		if (gameObject != null)
		{
			gameObject.transform.Rotate(0f, 0f, UnityEngine.Random.Range(0f, 360f));
		}
		List<CombatUnit> list = (!m_enemyAttacker) ? SingletonMono<CombatUnitManager>.Instance.EnemyUnits : SingletonMono<CombatUnitManager>.Instance.FriendlyUnits;
		foreach (CombatUnit item in list)
		{
			if (m_touchdownPos.XZDistance(item.transform.position) < m_configWeapon.HitArea && item.UnState == CombatUnit.UnitState.Alive && item.ConfigVehicle.Class != VehicleClass.Defence)
			{
				m_unitsBeingDamaged.Add(item);
			}
		}
	}

	protected void MolotovBombHit2()
	{
		foreach (CombatUnit item in m_unitsBeingDamaged)
		{
			if (item.UnState == CombatUnit.UnitState.Alive && item.ConfigVehicle.Class != VehicleClass.Defence)
			{
				// Uses the weapon's raw HitForce, unlike MolotovHit1 and MolotovHit2, which use
				// GetWeaponHitForce.
				item.SimpleDamage(m_configWeapon.HitForce);
			}
		}
	}

	protected void Release()
	{
		SingletonMono<ObjectPoolManager>.Instance.ReleasePoolObject(m_poolID, base.gameObject);
	}
}
