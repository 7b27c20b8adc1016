/*
 * Pooled mine that, once armed, polls for nearby opposing units every 0.3 seconds in a coroutine
 * and blows up with area damage on detection or when its optional timer runs out. Init sets the
 * timing and starts the scan, and Arm fixes the arm and explode times that Update uses for the LED
 * colours. For rolling mines, FixedUpdate pulls the body toward the nearest unit the scan found.
 * After exploding, the coroutine clears m_initialized and returns the object to its pool.
 */
using UnityEngine;
using System.Collections;

public class CombatMine : MonoBehaviour
{
	[SerializeField] private GameObject m_killExplosion;
	[SerializeField] private bool m_enableTimer;
	[SerializeField] private float m_timer;		// combat round based, can be ignored if enableTimer is false
	[SerializeField] private GameObject[] m_LEDs;		// blinking, turning red

	private int m_poolID;
	/// <summary>
	/// When true, the scan targets FriendlyUnits; otherwise it targets EnemyUnits.
	/// </summary>
	private bool m_enemy;
	public bool Enemy { set { m_enemy = value; } }

	private float m_armedTime;
	private float m_explodeTime;
	private float m_waitTime;
	private float m_randomWait;
	private float m_randomExpTime;
	private ConfigAbility m_configAbility;
	private bool m_enemyAttacker;
	private bool m_initialized;

	/// <summary>
	/// Nearest scanned unit within m_magDistance; it arms a waiting mine and steers a rolling one.
	/// </summary>
	private CombatUnit m_magneticEnemy;

	/// <summary>
	/// A positive timer replaces the serialized one and removes both random delays. With
	/// armOnContact the mine stays in WaitingTarget until a unit comes inside magDistance.
	/// </summary>
	public void Init(int poolID, ConfigAbility configAbility, float timer, float magDistance, bool enemyAttacker, bool armOnContact = false)
	{
		m_randomWait = Random.Range(0.5f, 1f);
		m_randomExpTime = Random.Range(0.5f, 3f);

		m_poolID = poolID;
		m_configAbility = configAbility;
		m_enemyAttacker = enemyAttacker;
		m_magDistance = magDistance;

		if (timer > 0f) {
			m_timer = timer;
			m_randomWait = 0f;
			m_randomExpTime = 0f;
		}

		if (armOnContact) {
			m_mineState = MineState.WaitingTarget;
		}
		else {
			Arm();
		}

		StartCoroutine(TargetScanner());

		m_magneticEnemy = null;
		m_initialized = true;
	}

	private void Arm()
	{
		// Example: Speed 1, random wait 0.75 and timer 5 give arming 1.75 s from now and, with
		// random explode time 2, explosion 8.75 s from now.
		m_waitTime = m_configAbility.Speed + m_randomWait;
		m_armedTime = Time.time + m_waitTime;
		m_explodeTime = m_armedTime + m_timer + m_randomExpTime;
		m_mineState = MineState.Armed;
	}

	public static ConfigAbility GetConfigAbility(bool rollingMine)
	{
		return new ConfigAbility() {
			Type = rollingMine ? AbilityType.RollingMine : AbilityType.Minefield,
			Speed = rollingMine ? ConfigConsts.Inst.RollingMinefieldSpeed : ConfigConsts.Inst.MinefieldSpeed,
			TriggerDistance = rollingMine ? ConfigConsts.Inst.RollingMinefieldDistance : ConfigConsts.Inst.MinefieldDistance,
			Effect = rollingMine ? ConfigConsts.Inst.RollingMinefieldEffect : ConfigConsts.Inst.MinefieldEffect,
			EffectArea = rollingMine ? ConfigConsts.Inst.RollingMinefieldArea : ConfigConsts.Inst.MinefieldArea
		};
	}

	private IEnumerator TargetScanner()
	{
		// Once set, detected stays true for the rest of the coroutine.
		bool detected = false;
		float minDist= float.MaxValue;
		m_magneticEnemy = null;
		bool waitArming = true;
		while (true) {
			if (waitArming && m_mineState == MineState.Armed) {
				yield return new WaitForSeconds(m_waitTime);	// minefield activated while rolling
			}
			waitArming = false;
			yield return new WaitForSeconds(0.3f);

			// Outside the Ongoing combat state the loop keeps ticking but skips scanning.
			if (SingletonMono<CombatMain>.Instance.State != CombatMain.CombatState.Ongoing)
				continue;

			var units = m_enemy ? SingletonMono<CombatUnitManager>.Instance.FriendlyUnits : SingletonMono<CombatUnitManager>.Instance.EnemyUnits;
			minDist = float.MaxValue;
			foreach (var u in units) {
				if (u.Type != UnitType.Drone && u.ConfigVehicle.Class != VehicleClass.Defence)
				{
					float dist = transform.position.XZDistance(u.transform.position);
					// Scatter mines use their effect area as the trigger radius; other types use
					// TriggerDistance.
					if (dist < (m_configAbility.Type == AbilityType.ScatterMines ? m_configAbility.EffectArea : m_configAbility.TriggerDistance)) {
						detected = true;
					}

					if (dist < m_magDistance && dist < minDist)
					{
						minDist = dist;
						m_magneticEnemy = u;
					}
				}
			}

			// A waiting mine that finds a target arms, drops the target, and waits out the arming
			// delay before scanning again.
			if (m_magneticEnemy != null && m_mineState == MineState.WaitingTarget) {
				Arm();
				m_magneticEnemy = null;
				waitArming = true;
				continue;
			}
			else if (m_mineState == MineState.Armed && (detected || (m_enableTimer && Time.time > m_explodeTime))) {
				// explode
				Vector3 posGround = transform.position;
				posGround.y = SingletonMono<CombatTerrainRaycast>.Instance.GetHeight(posGround) + 0.7f;
				if (m_killExplosion != null) {
					Utilities.InstantiateDynamicObject(m_killExplosion.gameObject, posGround);
				}
				CombatUnit.AreaDamage(null, transform.position, m_configAbility.Effect, m_configAbility.EffectArea, null, false, m_enemyAttacker, false);
				SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.MineExplosion);
				break;
			}
		}

		// when rolling
		if (m_configAbility.Type == AbilityType.RollingMine) {
			GetComponent<Rigidbody>().velocity = Vector3.zero;
			GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
		}
		// Clearing this stops the LED and rolling-force updates while the object sits in the pool.
		m_initialized = false;
		// return to pool
		SingletonMono<ObjectPoolManager>.Instance.ReleasePoolObject(m_poolID, gameObject);
	}

	protected void Update()
	{
		if (m_initialized && m_mineState == MineState.Armed) {
			foreach (var o in m_LEDs) {
				o.gameObject.GetComponent<Renderer>().material.color = Utilities.LED(m_armedTime - Time.time, m_explodeTime - Time.time);
			}
		}
	}

	protected void FixedUpdate()
	{
		if (m_initialized && m_configAbility.Type == AbilityType.RollingMine) {
			var rb = GetComponent<Rigidbody>();
			if (m_magneticEnemy != null) {
				var force = (m_magneticEnemy.transform.position - transform.position).normalized;
				// t is the distance as a fraction of magDistance. At half distance t² is 0.25, so
				// the factor is MagForce plus a quarter of the way toward 1. Multiplying by mass
				// keeps the acceleration the same for any body mass.
				var t = transform.position.XZDistance(m_magneticEnemy.transform.position) / m_magDistance;
				force.y = -0.3f;	// inverse gravity
				rb.isKinematic = false;
				rb.AddForce(force * Mathf.Lerp(ConfigConsts.Inst.RollingMinefieldMagForce, 1f, t * t) * rb.mass);
			}
			else {
				rb.isKinematic = true;
			}
		}
	}

	public enum MineState
	{
		WaitingTarget,
		Armed,
	}
	private MineState m_mineState;
	private float m_magDistance;

}
