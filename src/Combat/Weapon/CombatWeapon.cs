/*
 * Fires a combat unit's weapon, or a one-off ability munition, by spawning pooled projectile, beam
 * and effect objects. Init must run first: it caches the weapon config, muzzles, the pool ID for
 * the ammo type, and the starting ammo and magazine counts. FixedUpdate then dispatches on
 * m_cwType. Regular weapons run FireWeapon every physics step, which aims the turret, checks the
 * firing cones and fire rate, spawns the shot and handles reloads. ArtilleryStrike runs
 * FireArtillery once Bombard has armed it. The other kinds fire only when outside code calls
 * PrepareRPG, PrepareGC, PrepareMolotov, PrepareSM or DropBomb. A laser or electro beam persists
 * across steps until removed, or until CleanUp releases it to its pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CombatWeapon : MonoBehaviour
{
	public enum CWType
	{
		Regular,
		ArtilleryStrike,
		RPG,
		GasCanister,
		ScatterMines,
		Bomb,
		Molotov
	}

	/// <summary>
	/// Chooses the behaviour: FixedUpdate acts only for Regular and ArtilleryStrike, and Init looks
	/// up the owning unit only for Regular and RPG.
	/// </summary>
	[SerializeField]
	private CombatWeapon.CWType m_cwType;

	/// <summary>
	/// Owning unit, found among the parents in Init for Regular and RPG weapons; otherwise it stays
	/// null. FireWeapon and PrepareRPG read it without a null check.
	/// </summary>
	private CombatUnit m_unit;

	private ConfigWeapon m_configWeapon;

	/// <summary>
	/// Static, so every instance shares it; each Init overwrites it with the current Consts.
	/// </summary>
	private static ConfigConsts sm_configConsts;

	private ConfigAbility m_configAbility;

	/// <summary>
	/// Yaw pivot; FireWeapon turns it only about the world vertical axis. m_turretActual is the
	/// pitch pivot beneath it.
	/// </summary>
	private Transform m_turret;

	private Transform m_turretActual;

	private Transform m_muzzle;

	/// <summary>
	/// Time after which an idle turret may swing back to rest; every step that has a target pushes
	/// it forward by TurretReturnTime.
	/// </summary>
	private float m_turretReturnTime;

	/// <summary>
	/// Muzzles used round-robin through m_nextMuzzle; MG2 fires from all of them at once.
	/// </summary>
	private List<Transform> m_allMuzzles;

	private int m_nextMuzzle;

	private Transform m_barrel;

	/// <summary>
	/// The barrel spin speed eases toward m_barrelTargetSpeed, which drops to zero once
	/// m_barrelEndTime has passed.
	/// </summary>
	private float m_barrelCurrentSpeed;

	private float m_barrelTargetSpeed;

	private float m_barrelEndTime;

	/// <summary>
	/// Init sets this to float.MinValue, so the first shot is never held back by the rate check.
	/// </summary>
	private float m_lastFireTime;

	/// <summary>
	/// Starts at the lowest float so no beam counts as active before the first hit.
	/// </summary>
	private float m_beamEndTime = -3.40282347E+38f;

	/// <summary>
	/// Firing stops only when this equals exactly 0, so a config value below zero never reaches it
	/// and never runs out.
	/// </summary>
	private float m_ammo;

	private float m_ammoInMag;

	/// <summary>
	/// Only the pool ID that matches the weapon type is set in Init; the others keep their default
	/// of 0.
	/// </summary>
	private int m_projectileID;

	private int m_projectile_largeID;

	private int m_missileID;

	private int m_artilleryShellID;

	private int m_laserBeamID;

	private int m_electroBeamID;

	private int m_grenadeID;

	private int m_rocketID;

	private int m_flameID;

	private int m_mgID;

	/// <summary>
	/// -1 means no muzzle flash, either because the device perf level is low or because the config
	/// names none.
	/// </summary>
	private int m_muzzleFlashID = -1;

	/// <summary>
	/// Artillery strike state, set by Bombard and read by FireArtillery until m_artilleryStrikeEnd.
	/// </summary>
	private bool m_artilleryFiring;

	private Vector3 m_artilleryTarget;

	private float m_artilleryStrikeEnd;

	private CombatUnit m_artilleryHostUnit;

	/// <summary>
	/// Live pooled beam object, kept between steps while the beam lasts; null whenever no beam is
	/// shown.
	/// </summary>
	private CombatLaserBeam m_laserBeam;

	private CombatElectroBeam m_electroBeam;

	/// <summary>
	/// Prefab instantiated, not pooled, at each laser hit and parented to the struck unit.
	/// </summary>
	private GameObject m_laserSparkles;

	private CombatMuzzleFlash m_combatMuzzleFlash;

	private CombatMissile m_prefabCombatMissile;

	private CombatArtilleryShell m_prefabCombatArtilleryShell;

	private CombatProjectile m_prefabCombatProjectile;

	private CombatProjectile m_prefabCombatProjectile_large;

	private CombatLaserBeam m_prefabCombatLaserBeam;

	private CombatElectroBeam m_prefabCombatElectroBeam;

	private CombatArtilleryShell m_prefabCombatGrenade;

	private CombatRocket m_prefabCombatRocket;

	private CombatFlame m_prefabCombatFlame;

	private CombatMG m_prefabCombatMG;

	/// <summary>
	/// Unit the current beam is locked on; if the target changes, the beam is dropped in the
	/// non-firing branch.
	/// </summary>
	private CombatUnit m_beamEnemy;

	/// <summary>
	/// Remaining count of early shots given the random flag in FireWeapon; only enemy units start
	/// above zero.
	/// </summary>
	private int m_initialShotsThatMiss;

	/// <summary>
	/// Vertical aim error from the previous step, used to scale how fast direct-aim pitch
	/// converges.
	/// </summary>
	private float m_prevVerticalAngle;

	/// <summary>
	/// Channels kept so looping weapon sounds are not restarted while still playing.
	/// </summary>
	private AudioChannel m_audioChannel0;

	private AudioChannel m_audioChannel1;

	public ConfigWeapon ConfigWeapon
	{
		get
		{
			return this.m_configWeapon;
		}
	}

	public Transform Turret
	{
		get
		{
			return this.m_turret;
		}
	}

	public Transform TurretActual
	{
		get
		{
			return this.m_turretActual;
		}
	}

	public Transform Muzzle
	{
		get
		{
			return this.m_muzzle;
		}
	}

	/// <summary>
	/// Must run before the first FixedUpdate. The asserts require a muzzle and a config, and
	/// require an RPG to carry a Rocket weapon, because PrepareRPG spawns from the rocket pool.
	/// </summary>
	public void Init(ConfigWeapon configWeapon, Transform turret, Transform turretActual, Transform muzzle)
	{
		DebugUtils.Assert(muzzle != null, "must have muzzle transform");
		DebugUtils.Assert(configWeapon != null, "must have ConfigWeapon");
		DebugUtils.Assert(this.m_cwType != CombatWeapon.CWType.RPG || configWeapon.Type == WeaponType.Rocket, "RPGs must have a Rocket weapon");
		this.m_configWeapon = configWeapon;
		this.m_turret = turret;
		this.m_turretActual = turretActual;
		this.m_muzzle = muzzle;
		this.m_lastFireTime = float.MinValue;
		if (this.m_turret != null)
		{
			// With a turret, every child whose name starts with the muzzle prefix becomes a firing
			// point; without one, the single given muzzle is the only entry.
			this.m_allMuzzles = Utilities.FindChildObjectsNameStartsWith(this.m_turret, UIPaths.ObjectTurretMuzzle, false);
			DebugUtils.Assert(this.m_allMuzzles.Count > 0, "must have muzzles");
			this.m_barrel = Utilities.FindNamedChildObject(this.m_turret, UIPaths.ObjectTurretBarrel);
		}
		else
		{
			this.m_allMuzzles = new List<Transform>();
			this.m_allMuzzles.Add(this.m_muzzle);
		}
		// Muzzle flashes are pooled only on devices at perf level 5 or above, and only when the
		// config names a flash.
		if (SingletonMonoPersistent<GameApplication>.Instance.DevicePerfLevel >= 5 && this.m_muzzle != null && this.m_configWeapon.MuzzleFlash != null && this.m_configWeapon.MuzzleFlash != string.Empty)
		{
			this.m_muzzleFlashID = SingletonMono<ObjectPoolManager>.Instance.GetPoolID(null, UIPaths.COMBAT_PREFAB_PARTICLES + this.m_configWeapon.MuzzleFlash);
		}
		if (this.m_cwType == CombatWeapon.CWType.Regular || this.m_cwType == CombatWeapon.CWType.RPG)
		{
			DebugUtils.Assert(base.transform.parent != null, "must have parent");
			this.m_unit = base.GetComponentInParent<CombatUnit>();
		}
		DebugUtils.Assert(ConfigManager.Instance.ConfigData.Consts != null, "must have Consts");
		CombatWeapon.sm_configConsts = ConfigManager.Instance.ConfigData.Consts;
		// The ammo prefab is loaded by name for every weapon type; the switch below decides which
		// component to read from it.
		GameObject ammoPrefab = (GameObject)Utilities.GetAsset(UIPaths.COMBAT_PREFAB_WEAPONS + this.m_configWeapon.AmmoPrefabName, true);
		if (this.m_turret != null)
		{
			// Both turret pivots start from their rest pose, which the idle-return code in
			// FireWeapon drives back toward.
			this.m_turret.transform.localRotation = Quaternion.identity;
		}
		if (this.m_turretActual != null)
		{
			this.m_turretActual.transform.localRotation = Quaternion.identity;
		}
		if (this.m_unit != null && this.m_unit.Enemy)
		{
			// Shot count is inaccuracy time multiplied by effective shots per second, truncated.
			// For example, 2.5 × 2 shots/s × 1.0 ROF increase gives 5.
			this.m_initialShotsThatMiss = (int)(ConfigConsts.Inst.InitialEnemyWeaponInaccuracy * CombatDriverStats.GetWeaponRateOfFire(this.m_unit, this.m_configWeapon) * this.m_unit.ROFIncrease);
		}
		else
		{
			this.m_initialShotsThatMiss = 0;
		}
		// Caches the prefab component and its pool ID for this weapon type only. Later code that
		// spawns from another type's pool depends on the matching case having run; Prepare* and
		// DropBomb, for instance, use the Artillery pool.
		switch (this.m_configWeapon.Type)
		{
		case WeaponType.MG:
			this.m_prefabCombatProjectile = ammoPrefab.GetComponent<CombatProjectile>();
			this.m_projectileID = SingletonMono<ObjectPoolManager>.Instance.GetPoolID(this.m_prefabCombatProjectile.gameObject, null);
			break;
		case WeaponType.Cannon:
			this.m_prefabCombatProjectile_large = ammoPrefab.GetComponent<CombatProjectile>();
			this.m_projectile_largeID = SingletonMono<ObjectPoolManager>.Instance.GetPoolID(this.m_prefabCombatProjectile_large.gameObject, null);
			break;
		case WeaponType.Missile:
			this.m_prefabCombatMissile = ammoPrefab.GetComponent<CombatMissile>();
			this.m_missileID = SingletonMono<ObjectPoolManager>.Instance.GetPoolID(this.m_prefabCombatMissile.gameObject, null);
			break;
		case WeaponType.Artillery:
			this.m_prefabCombatArtilleryShell = ammoPrefab.GetComponent<CombatArtilleryShell>();
			this.m_artilleryShellID = SingletonMono<ObjectPoolManager>.Instance.GetPoolID(this.m_prefabCombatArtilleryShell.gameObject, null);
			break;
		case WeaponType.Rocket:
			this.m_prefabCombatRocket = ammoPrefab.GetComponent<CombatRocket>();
			this.m_rocketID = SingletonMono<ObjectPoolManager>.Instance.GetPoolID(this.m_prefabCombatRocket.gameObject, null);
			break;
		case WeaponType.Laser:
			this.m_prefabCombatLaserBeam = ammoPrefab.GetComponent<CombatLaserBeam>();
			this.m_laserBeamID = SingletonMono<ObjectPoolManager>.Instance.GetPoolID(this.m_prefabCombatLaserBeam.gameObject, null);
			break;
		case WeaponType.Electrogun:
			this.m_prefabCombatElectroBeam = ammoPrefab.GetComponent<CombatElectroBeam>();
			this.m_electroBeamID = SingletonMono<ObjectPoolManager>.Instance.GetPoolID(this.m_prefabCombatElectroBeam.gameObject, null);
			break;
		case WeaponType.Grenade:
			this.m_prefabCombatGrenade = ammoPrefab.GetComponent<CombatArtilleryShell>();
			this.m_grenadeID = SingletonMono<ObjectPoolManager>.Instance.GetPoolID(this.m_prefabCombatGrenade.gameObject, null);
			break;
		case WeaponType.Flame:
			this.m_prefabCombatFlame = ammoPrefab.GetComponent<CombatFlame>();
			this.m_flameID = SingletonMono<ObjectPoolManager>.Instance.GetPoolID(this.m_prefabCombatFlame.gameObject, null);
			break;
		case WeaponType.MG2:
			this.m_prefabCombatMG = ammoPrefab.GetComponent<CombatMG>();
			this.m_mgID = SingletonMono<ObjectPoolManager>.Instance.GetPoolID(this.m_prefabCombatMG.gameObject, null);
			break;
		}
		this.m_ammo = this.m_configWeapon.Ammo;
		// The magazine starts full; FireWeapon refills it whenever it reaches exactly 0 while
		// reserve ammo remains.
		this.m_ammoInMag = CombatDriverStats.GetWeaponMagSize(this.m_unit, this.m_configWeapon);
		this.m_laserBeam = null;
		this.m_electroBeam = null;
		// Only lasers need the sparkle prefab, for UpdateLaserBeam hits.
		if (this.m_configWeapon.Type == WeaponType.Laser)
		{
			this.m_laserSparkles = (GameObject)Utilities.GetAsset(UIPaths.COMBAT_PREFAB_PARTICLES + UIPaths.ParticlesSparkles, true);
		}
	}

	protected void FixedUpdate()
	{
		// Nothing fires or aims once combat has finished. Beams are not removed here; CleanUp does
		// that.
		if (SingletonMono<CombatMain>.Instance.State != CombatMain.CombatState.Finished)
		{
			switch (this.m_cwType)
			{
			case CombatWeapon.CWType.Regular:
				this.FireWeapon();
				break;
			case CombatWeapon.CWType.ArtilleryStrike:
				this.FireArtillery();
				break;
			}
		}
	}

	/// <summary>
	/// Returns any live beam objects to their pools; call it before discarding the weapon.
	/// </summary>
	public void CleanUp()
	{
		this.RemoveLaserBeam();
		this.RemoveElectroBeam();
	}

	/// <summary>
	/// One physics step: validate the target, turn the turret and decide canFire, then either fire
	/// if the rate, ammo and combat state allow, or maintain a live beam. The barrel spin is
	/// updated at the end in both cases.
	/// </summary>
	protected void FireWeapon()
	{
		float angle;
		float rotStep;
		Vector3 hitPosition;
		bool canFire = true;
		CombatUnit combatUnit = this.m_unit.WeaponTarget;
		// A dead or non-visible target, or an EMP on this unit, is treated as no target. Clearing
		// m_beamEnemy as well makes the beam branch below remove any live beam.
		if (combatUnit != null && (combatUnit.UnState == CombatUnit.UnitState.Killed || combatUnit.SpawnState != CombatUnit.UnitSpawnState.Visible || this.m_unit.UnderEMP))
		{
			combatUnit = null;
			this.m_beamEnemy = null;
		}
		if (combatUnit != null)
		{
			if (!this.m_unit.UnderEMP)
			{
				if (this.m_turret != null)
				{
					// Aiming works in the horizontal plane: x0z drops the height difference, so
					// only yaw error counts here.
					Vector3 targetDir = Extensions.x0z(combatUnit.UnitCenter - this.m_turret.transform.position).normalized;
					angle = Vector3.Angle(Extensions.x0z(this.m_turret.transform.forward).normalized, targetDir);
					// The step is capped at the remaining angle so the turret never overshoots.
					rotStep = Mathf.Min(this.m_configWeapon.TurretSpeed * Time.fixedDeltaTime, angle);
					if (angle < this.m_configWeapon.FiringAngleH)
					{
						// Inside the firing cone the step shrinks in proportion to the error. For
						// example, with TurretSpeed 90, a 0.02 s step (1.8°) and a 5° error in a
						// 10° cone, the step is 1.8 × 0.5 = 0.9°.
						rotStep *= angle / this.m_configWeapon.FiringAngleH;
					}
					// Vector3.Angle is unsigned, so the angle to the turret's right vector picks
					// the side: above 90° the target lies to the left and the turret turns
					// negatively.
					if (Vector3.Angle(Extensions.x0z(this.m_turret.transform.right).normalized, targetDir) > 90f)
					{
						this.m_turret.transform.Rotate(0f, -rotStep, 0f, Space.World);
					}
					else
					{
						this.m_turret.transform.Rotate(0f, rotStep, 0f, Space.World);
					}
					// Uses the error measured before this step's turn, so the shot waits until the
					// target was already inside the cone.
					if (angle > this.m_configWeapon.FiringAngleH)
					{
						canFire = false;
					}
					if (this.m_turretActual != null)
					{
						if (this.m_configWeapon.TurretDirectAim)
						{
							// Mathf.Lerp clamps its factor, so a pitch error of 5° or more slerps
							// at full rate and smaller errors slow to as little as 0.01, easing
							// the final approach.
							float aimSpeed = Mathf.Lerp(0.01f, 1f, this.m_prevVerticalAngle / 5f);
							Quaternion localRotation = this.m_turretActual.transform.localRotation;
							Vector3 toTarget = (combatUnit.UnitCenter - this.m_turretActual.transform.position).normalized;
							Quaternion lookRotation = Quaternion.LookRotation(toTarget, this.m_turret.transform.up);
							this.m_turretActual.transform.rotation = Quaternion.Slerp(this.m_turretActual.transform.rotation, lookRotation, Time.deltaTime * aimSpeed);
							// Keeps only the new pitch and restores the previous local yaw and
							// roll, so this pivot never takes over yaw from m_turret.
							this.m_turretActual.transform.localRotation = Quaternion.Euler(this.m_turretActual.transform.localRotation.eulerAngles.x, localRotation.eulerAngles.y, localRotation.eulerAngles.z);
							Quaternion currentRot = Quaternion.Euler(this.m_turretActual.transform.rotation.eulerAngles.x, localRotation.eulerAngles.y, localRotation.eulerAngles.z);
							Quaternion targetRot = Quaternion.Euler(lookRotation.eulerAngles.x, localRotation.eulerAngles.y, localRotation.eulerAngles.z);
							// The error compares pitch only, against the look rotation, and gates
							// firing by FiringAngleV.
							angle = Quaternion.Angle(currentRot, targetRot);
							this.m_prevVerticalAngle = angle;
							if (angle > this.m_configWeapon.FiringAngleV)
							{
								canFire = false;
							}
						}
						else
						{
							// Without direct aim, the barrel pitches toward the fixed elevation
							// -TurretMaxRotV. The local Euler x in [0,360) is mapped to
							// (-180,180]; for example, 350 becomes -10.
							angle = this.m_turretActual.transform.localRotation.eulerAngles.x;
							if (angle > 180f)
							{
								angle -= 360f;
							}
							float minAngleV = -this.m_configWeapon.TurretMaxRotV;
							rotStep = Mathf.Abs(minAngleV - angle);
							rotStep = Mathf.Min(this.m_configWeapon.TurretSpeed / 2f * Time.fixedDeltaTime, rotStep);
							// The barrel is in its firing band once it is within FiringAngleV of
							// the limit. For example, with TurretMaxRotV 30 and FiringAngleV 10,
							// that means angle ≤ -20, after which the step is scaled by the
							// distance left over 10.
							bool withinFiringAngle = angle <= -(this.m_configWeapon.TurretMaxRotV - this.m_configWeapon.FiringAngleV);
							if (withinFiringAngle)
							{
								rotStep *= Mathf.Abs(minAngleV - angle) / this.m_configWeapon.FiringAngleV;
							}
							this.m_turretActual.transform.Rotate((angle >= minAngleV) ? (-rotStep) : rotStep, 0f, 0f, Space.World);
							// Drones may fire before the barrel reaches its firing band.
							if (this.m_unit.Type != UnitType.Drone && !withinFiringAngle)
							{
								canFire = false;
							}
						}
					}
				}
				else
				{
					// Without a turret, the whole unit's facing must be within the horizontal
					// cone; this method never turns the unit.
					Vector3 position = this.m_unit.transform.position;
					Vector3 forward = this.m_unit.transform.forward;
					Vector3 from = Extensions.x0z(combatUnit.UnitCenter - position).normalized;
					angle = Vector3.Angle(Extensions.x0z(forward).normalized, from);
					if (angle > this.m_configWeapon.FiringAngleH)
					{
						canFire = false;
					}
				}
			}
			this.m_turretReturnTime = Time.time + ConfigConsts.Inst.TurretReturnTime;
		}
		else if (this.m_turret != null && Time.time > this.m_turretReturnTime)
		{
			// Idle return: local yaw is in [0,360), and values under 180 turn back negatively, the
			// rest positively, until within 0.2° of zero.
			float yaw = this.m_turret.localRotation.eulerAngles.y;
			if (Mathf.Abs(yaw) > 0.2f)
			{
				rotStep = Mathf.Min(this.m_configWeapon.TurretSpeed * Time.fixedDeltaTime, yaw);
				this.m_turret.transform.Rotate(0f, (yaw < 180f) ? (-rotStep) : rotStep, 0f, Space.World);
			}
			if (this.m_turretActual != null)
			{
				// Pitch is negated and wrapped into (-180,180], then stepped back toward zero at
				// half the turret speed.
				angle = -this.m_turretActual.localRotation.eulerAngles.x;
				if (angle < -180f)
				{
					angle += 360f;
				}
				rotStep = Mathf.Min(this.m_configWeapon.TurretSpeed / 2f * Time.fixedDeltaTime, Mathf.Abs(angle));
				this.m_turretActual.transform.Rotate((angle <= 0f) ? (-rotStep) : rotStep, 0f, 0f, Space.World);
			}
		}
		float time = Time.time;
		// Seconds between shots. For example, 2 shots/s, ROF increase 1, GlobalROFScale 1 and
		// StunSlowdown 2 give 1 / 2 × 1 / 2 = 1 s.
		float fireInterval = 1f / (CombatDriverStats.GetWeaponRateOfFire(this.m_unit, this.m_configWeapon) * this.m_unit.ROFIncrease) * CombatWeapon.sm_configConsts.GlobalROFScale / (float)this.m_unit.StunSlowdown;
		if (combatUnit != null && time - this.m_lastFireTime > fireInterval && canFire && this.m_unit.SpawnState == CombatUnit.UnitSpawnState.Visible && this.m_ammo != 0f && SingletonMono<CombatMain>.Instance.State == CombatMain.CombatState.Ongoing)
		{
			if (this.m_unit.SpawnState == CombatUnit.UnitSpawnState.Invisible)
			{
				this.m_unit.CancelRadioSilence();
			}
			// Advances the shot time by the unstunned interval, then clamps it to now, so the
			// stored time never lies in the past and idle periods do not bank extra shots.
			this.m_lastFireTime += 1f / (CombatDriverStats.GetWeaponRateOfFire(this.m_unit, this.m_configWeapon) * this.m_unit.ROFIncrease) * CombatWeapon.sm_configConsts.GlobalROFScale;
			if (this.m_lastFireTime < time)
			{
				this.m_lastFireTime = time;
			}
			// Takes the next muzzle and wraps around. For example, with 3 muzzles the index cycles
			// 0, 1, 2, 0.
			Transform muzzle = this.m_allMuzzles[this.m_nextMuzzle];
			this.m_nextMuzzle = (this.m_nextMuzzle + 1) % this.m_allMuzzles.Count;
			// Each shot spins the barrel up and keeps its target speed for 3 s after the latest
			// shot.
			this.m_barrelTargetSpeed = 1000f;
			this.m_barrelEndTime = Time.time + 3f;
			bool employedAccuracy = false;
			if (this.m_initialShotsThatMiss > 0)
			{
				// The int overload of Random.Range excludes its upper bound, so the flag is true
				// with chance (n-1)/n. For example, n = 4 gives 3/4, and the final early shot, at
				// n = 1, always gets false.
				employedAccuracy = (UnityEngine.Random.Range(0, this.m_initialShotsThatMiss) != 0);
				this.m_initialShotsThatMiss--;
			}
			int shotsFired = 0;
			switch (this.m_configWeapon.Type)
			{
			case WeaponType.MG:
			case WeaponType.Cannon:
			{
				// MG and Cannon share the projectile component and differ only in pool and sound;
				// the sound is chosen by the ammo prefab name.
				int poolID = (this.m_configWeapon.Type == WeaponType.MG) ? this.m_projectileID : this.m_projectile_largeID;
				GameObject poolObject = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(poolID);
				CombatProjectile projectile = poolObject.GetComponent<CombatProjectile>();
				poolObject.transform.position = muzzle.transform.position;
				poolObject.transform.rotation = muzzle.transform.rotation;
				// Speed varies by ±SpeedRandomness. For example, Speed 100 with 0.1 gives between
				// 90 and 110.
				projectile.Init(this.m_unit, this.m_configWeapon, combatUnit, this.m_configWeapon.Speed * UnityEngine.Random.Range(1f - this.m_configWeapon.SpeedRandomness, 1f + this.m_configWeapon.SpeedRandomness), poolID, employedAccuracy);
				if (this.m_configWeapon.AmmoPrefabName.Equals("combat_projectile_insane"))
				{
					SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Weapon, AudioID.HeavyCannon, 1f);
				}
				else
				{
					SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Weapon, AudioID.LightCannon, 1f);
				}
				shotsFired = 1;
				break;
			}
			case WeaponType.Missile:
			{
				GameObject poolObject = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(this.m_missileID);
				CombatMissile missile = poolObject.GetComponent<CombatMissile>();
				poolObject.transform.position = muzzle.transform.position;
				poolObject.transform.rotation = muzzle.transform.rotation;
				missile.Init(this.m_unit, this.m_configWeapon, combatUnit, this.m_configWeapon.Speed * UnityEngine.Random.Range(1f - this.m_configWeapon.SpeedRandomness, 1f + this.m_configWeapon.SpeedRandomness), this.m_missileID, employedAccuracy);
				SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Weapon, AudioID.MissileLaunch, 1f);
				shotsFired = 1;
				break;
			}
			case WeaponType.Artillery:
			{
				GameObject poolObject = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(this.m_artilleryShellID);
				CombatArtilleryShell shell = poolObject.GetComponent<CombatArtilleryShell>();
				poolObject.transform.position = muzzle.transform.position;
				poolObject.transform.rotation = muzzle.transform.rotation;
				shell.Init(this.m_unit, this.m_configWeapon, combatUnit, combatUnit.transform.position, this.m_configWeapon.Speed * UnityEngine.Random.Range(1f - this.m_configWeapon.SpeedRandomness, 1f + this.m_configWeapon.SpeedRandomness), Vector3.zero, this.m_artilleryShellID, CombatArtilleryShell.ArtilleryShellType.Regular, null, employedAccuracy, this.m_unit.Enemy);
				SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Weapon, AudioID.Artillery, 1f);
				shotsFired = 1;
				break;
			}
			case WeaponType.Rocket:
			{
				GameObject poolObject = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(this.m_rocketID);
				CombatRocket rocket = poolObject.GetComponent<CombatRocket>();
				poolObject.transform.position = muzzle.transform.position;
				poolObject.transform.rotation = muzzle.transform.rotation;
				rocket.Init(this.m_unit, this.m_configWeapon, combatUnit, this.m_configWeapon.Speed * UnityEngine.Random.Range(1f - this.m_configWeapon.SpeedRandomness, 1f + this.m_configWeapon.SpeedRandomness), this.m_rocketID, CombatRocket.CombatRocketType.Regular, muzzle, employedAccuracy);
				shotsFired = 1;
				break;
			}
			case WeaponType.Laser:
			{
				// A laser shot counts only when the raycast reaches the target. On a miss,
				// shotsFired stays 0 and no ammo is spent, although the shot time has already
				// advanced.
				if (this.UpdateLaserBeam(combatUnit, out hitPosition))
				{
					this.m_beamEnemy = combatUnit;
					GameObject sparkles = UnityEngine.Object.Instantiate(this.m_laserSparkles, hitPosition, Quaternion.identity) as GameObject;
					sparkles.transform.parent = combatUnit.transform;
					combatUnit.ParentedEffects.Add(sparkles);
					shotsFired = 1;
					// For beams, Speed is reused as the beam's lifetime in seconds; damage is
					// applied once per shot through Hit, not per step of the beam.
					this.m_beamEndTime = Time.time + this.m_configWeapon.Speed;
					combatUnit.Hit(this.m_configWeapon, this.m_unit.AimedShot, Vector3.zero, this.m_unit, this.m_unit.Enemy, false);
					SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Weapon, AudioID.Laser, 1f);
				}
				break;
			}
			case WeaponType.Electrogun:
			{
				if (this.UpdateElectroBeam(combatUnit, out hitPosition))
				{
					this.m_beamEnemy = combatUnit;
					shotsFired = 1;
					this.m_beamEndTime = Time.time + this.m_configWeapon.Speed;
					combatUnit.Hit(this.m_configWeapon, this.m_unit.AimedShot, Vector3.zero, this.m_unit, this.m_unit.Enemy, false);
					// Besides damage, each electro shot stuns the target with the config's Opt0
					// value.
					combatUnit.Stun(this.m_configWeapon.Opt0);
					// The electro sound starts only when its channel is free, so rapid shots do
					// not stack the clip.
					if (this.m_audioChannel0 == null || !SingletonMonoPersistent<AudioController>.Instance.IsChannelPlaying(this.m_audioChannel0))
					{
						this.m_audioChannel0 = SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Weapon, AudioID.Electrogun, 1f);
					}
				}
				break;
			}
			case WeaponType.Grenade:
			{
				GameObject poolObject = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(this.m_grenadeID);
				CombatArtilleryShell grenade = poolObject.GetComponent<CombatArtilleryShell>();
				poolObject.transform.position = muzzle.transform.position;
				poolObject.transform.rotation = muzzle.transform.rotation;
				grenade.Init(this.m_unit, this.m_configWeapon, combatUnit, combatUnit.transform.position, this.m_configWeapon.Speed * UnityEngine.Random.Range(1f - this.m_configWeapon.SpeedRandomness, 1f + this.m_configWeapon.SpeedRandomness), Vector3.zero, this.m_grenadeID, CombatArtilleryShell.ArtilleryShellType.Regular, null, employedAccuracy, this.m_unit.Enemy);
				SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Weapon, AudioID.Grenade, 1f);
				shotsFired = 1;
				break;
			}
			case WeaponType.Flame:
			{
				GameObject poolObject = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(this.m_flameID);
				CombatFlame flame = poolObject.GetComponent<CombatFlame>();
				poolObject.transform.position = muzzle.transform.position;
				poolObject.transform.rotation = muzzle.transform.rotation;
				// The flame follows the pitch pivot when there is one, otherwise the yaw pivot.
				flame.Init(this.m_unit, combatUnit, this.m_configWeapon, this.m_flameID, (this.m_turretActual != null) ? this.m_turretActual : this.m_turret);
				SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Weapon_Flamethrower, AudioID.Flamethrower, 1f);
				shotsFired = 1;
				break;
			}
			case WeaponType.MG2:
			{
				// MG2 fires one round from every muzzle per shot, yet shotsFired stays 1, so ammo
				// and the magazine count volleys rather than rounds.
				foreach (Transform transform in this.m_allMuzzles)
				{
					GameObject poolObject = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(this.m_mgID);
					CombatMG mg = poolObject.GetComponent<CombatMG>();
					poolObject.transform.position = transform.transform.position;
					poolObject.transform.rotation = transform.transform.rotation;
					mg.Init(this.m_unit, combatUnit, this.m_configWeapon, this.m_mgID, transform, employedAccuracy);
				}
				if (this.m_configWeapon.TurretName.Equals("turret_large_modified_mg_a"))
				{
					SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Weapon, AudioID.Minigun, 1f);
				}
				else
				{
					// Picks the loop clip one time in three and the start clip otherwise. Each of
					// the two channels is restarted only once it has gone quiet.
					AudioID audioID = (UnityEngine.Random.Range(0, 3) == 0) ? AudioID.WEP_MG_Loop : AudioID.WEP_MG_Start;
					if (this.m_audioChannel0 == null || !SingletonMonoPersistent<AudioController>.Instance.IsChannelPlaying(this.m_audioChannel0))
					{
						this.m_audioChannel0 = SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Weapon, audioID, 1f);
					}
					if (this.m_audioChannel1 == null || !SingletonMonoPersistent<AudioController>.Instance.IsChannelPlaying(this.m_audioChannel1))
					{
						this.m_audioChannel1 = SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Weapon, audioID, 1f);
					}
				}
				shotsFired = 1;
				break;
			}
			}
			// The flash is placed at the muzzle that just fired but parented to the primary
			// muzzle, keeping its world pose so it moves with the turret.
			if (this.m_muzzleFlashID != -1 && this.m_muzzle != null)
			{
				GameObject poolObject = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(this.m_muzzleFlashID);
				poolObject.transform.position = muzzle.transform.position;
				poolObject.transform.rotation = muzzle.transform.rotation;
				poolObject.transform.SetParent(this.m_muzzle, true);
				ParticleSystem particles = poolObject.GetComponent<ParticleSystem>();
				if (particles != null)
				{
					particles.Play();
				}
				this.m_combatMuzzleFlash = poolObject.GetComponent<CombatMuzzleFlash>();
				if (this.m_combatMuzzleFlash != null)
				{
					this.m_combatMuzzleFlash.Play();
				}
			}
			this.m_ammo -= (float)shotsFired;
			this.m_ammoInMag -= (float)shotsFired;
			// The magazine reloads only when it hits exactly 0 with reserve left. The reload delay
			// is added to the shot time; for example, a 2 s reload with ROF increase 1 and scale 1
			// delays the next shot by 2 s beyond the usual interval.
			if (this.m_ammoInMag == 0f && this.m_ammo != 0f)
			{
				this.m_ammoInMag = CombatDriverStats.GetWeaponMagSize(this.m_unit, this.m_configWeapon);
				this.m_lastFireTime += CombatDriverStats.GetWeaponReloadTime(this.m_unit, this.m_configWeapon) / this.m_unit.ROFIncrease * CombatWeapon.sm_configConsts.GlobalReloadTimeScale;
			}
		}
		else
		{
			// Between shots a beam is redrawn to follow the target, or released once it expires,
			// loses or changes its target, or leaves the firing cone.
			switch (this.m_configWeapon.Type)
			{
			case WeaponType.Laser:
				if (Time.time > this.m_beamEndTime || combatUnit == null || this.m_beamEnemy != combatUnit || !canFire)
				{
					this.RemoveLaserBeam();
				}
				else
				{
					this.UpdateLaserBeam(combatUnit, out hitPosition);
				}
				break;
			case WeaponType.Electrogun:
				if (Time.time > this.m_beamEndTime || combatUnit == null || this.m_beamEnemy != combatUnit || !canFire)
				{
					this.RemoveElectroBeam();
				}
				else
				{
					this.UpdateElectroBeam(combatUnit, out hitPosition);
				}
				break;
			}
		}
		if (this.m_barrel != null)
		{
			// Exponential smoothing moves the speed 2% toward the target each step, so the barrel
			// spins up and winds down gradually.
			this.m_barrelCurrentSpeed = this.m_barrelCurrentSpeed * 0.98f + this.m_barrelTargetSpeed * 0.02f;
			this.m_barrel.Rotate(0f, 0f, this.m_barrelCurrentSpeed * Time.fixedDeltaTime);
			if (Time.time > this.m_barrelEndTime)
			{
				this.m_barrelTargetSpeed = 0f;
			}
		}
	}

	/// <summary>
	/// Raycasts from the muzzle toward the target's centre with no range limit. It succeeds only if
	/// the first collider hit has a rigidbody on the target's own GameObject, so anything in
	/// between blocks the beam. On success it reuses or fetches the one pooled beam and stretches
	/// it to the jittered hit point.
	/// </summary>
	protected bool UpdateLaserBeam(CombatUnit enemy, out Vector3 hitPosition)
	{
		RaycastHit raycastHit;
		Vector3 direction = (enemy.UnitCenter - this.m_muzzle.transform.position).normalized;
		hitPosition = Vector3.zero;
		if (Physics.Raycast(new Ray(this.m_muzzle.transform.position, direction), out raycastHit) && raycastHit.rigidbody != null && raycastHit.rigidbody.gameObject == enemy.gameObject)
		{
			if (this.m_laserBeam == null)
			{
				GameObject poolObject = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(this.m_laserBeamID);
				this.m_laserBeam = poolObject.GetComponent<CombatLaserBeam>();
			}
			hitPosition = raycastHit.point;
			// The hit point is offset by a random vector from Utilities.RandomUnitVector3 scaled
			// by XZRandom, so successive shots flicker around the impact.
			hitPosition += Utilities.RandomUnitVector3() * this.m_configWeapon.XZRandom;
			this.m_laserBeam.Init(this.m_unit);
			float distance = Vector3.Distance(this.m_muzzle.transform.position, hitPosition);
			// The beam base is scaled along z to the muzzle-to-hit distance and then turned with
			// LookAt, so its length matches the gap.
			this.m_laserBeam.LaserBeamBase.localScale = new Vector3(0.5f, 0.5f, distance);
			this.m_laserBeam.LaserBeamBase.position = this.m_muzzle.transform.position;
			this.m_laserBeam.LaserBeamBase.LookAt(hitPosition);
			// The impact sprite sits 3 units from the hit toward the camera, faces the camera, and
			// gets a random spin each update.
			this.m_laserBeam.LaserBeamHit.position = hitPosition + Vector3.Normalize(Camera.main.transform.position - hitPosition) * 3f;
			this.m_laserBeam.LaserBeamHit.rotation = Camera.main.transform.rotation * Quaternion.Euler(90f, 0f, 0f);
			this.m_laserBeam.LaserBeamHit.localRotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
			this.m_laserBeam.LaserBeamGlare.position = this.m_muzzle.transform.position;
			this.m_laserBeam.SparklesPS.GetComponent<ParticleSystem>().Play();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Same visibility test and hit jitter as UpdateLaserBeam, but here the length comes from
	/// particles. At start speed 1, a lifetime equal to the distance lets each particle travel
	/// exactly from muzzle to hit.
	/// </summary>
	protected bool UpdateElectroBeam(CombatUnit enemy, out Vector3 hitPosition)
	{
		RaycastHit raycastHit;
		Vector3 direction = (enemy.UnitCenter - this.m_muzzle.transform.position).normalized;
		hitPosition = Vector3.zero;
		if (Physics.Raycast(new Ray(this.m_muzzle.transform.position, direction), out raycastHit) && raycastHit.rigidbody != null && raycastHit.rigidbody.gameObject == enemy.gameObject)
		{
			if (this.m_electroBeam == null)
			{
				GameObject poolObject = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(this.m_electroBeamID);
				this.m_electroBeam = poolObject.GetComponent<CombatElectroBeam>();
			}
			hitPosition = raycastHit.point;
			hitPosition += Utilities.RandomUnitVector3() * this.m_configWeapon.XZRandom;
			this.m_electroBeam.Init(this.m_unit);
			float distance = Vector3.Distance(this.m_muzzle.transform.position, hitPosition);
			// The system is stopped before its start values change, then restarted so new
			// particles use the new length.
			this.m_electroBeam.ElectroBeamPS.Stop();
			this.m_electroBeam.ElectroBeamPS.startLifetime = distance;
			this.m_electroBeam.ElectroBeamPS.startSpeed = 1f;
			this.m_electroBeam.ElectroBeamPS.Play();
			this.m_electroBeam.ElectroBeamBase.position = this.m_muzzle.transform.position;
			this.m_electroBeam.ElectroBeamBase.LookAt(hitPosition);
			this.m_electroBeam.ElectroBeamHit.position = hitPosition + Vector3.Normalize(Camera.main.transform.position - hitPosition) * 3f;
			this.m_electroBeam.ElectroBeamHit.rotation = Camera.main.transform.rotation * Quaternion.Euler(90f, 0f, 0f);
			this.m_electroBeam.ElectroBeamHit.localRotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
			this.m_electroBeam.ElectroBeamGlare.position = this.m_muzzle.transform.position;
			this.m_electroBeam.SparklesPS.GetComponent<ParticleSystem>().Play();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the beam to the laser pool and clears the reference, so the next successful update
	/// fetches a fresh one. Calling it with no beam does nothing.
	/// </summary>
	protected void RemoveLaserBeam()
	{
		if (this.m_laserBeam != null)
		{
			SingletonMono<ObjectPoolManager>.Instance.ReleasePoolObject(this.m_laserBeamID, this.m_laserBeam.gameObject);
			this.m_laserBeam = null;
		}
	}

	protected void RemoveElectroBeam()
	{
		if (this.m_electroBeam != null)
		{
			SingletonMono<ObjectPoolManager>.Instance.ReleasePoolObject(this.m_electroBeamID, this.m_electroBeam.gameObject);
			this.m_electroBeam = null;
		}
	}

	/// <summary>
	/// Runs each physics step for ArtilleryStrike weapons. It does nothing until Bombard arms it,
	/// pauses while combat is not ongoing, and disarms itself once the strike time ends.
	/// </summary>
	protected void FireArtillery()
	{
		if (!this.m_artilleryFiring)
		{
			return;
		}
		if (SingletonMono<CombatMain>.Instance.State != CombatMain.CombatState.Ongoing)
		{
			return;
		}
		if (Time.time > this.m_artilleryStrikeEnd)
		{
			this.m_artilleryFiring = false;
			return;
		}
		float time = Time.time;
		// Rate comes from the ability config, not the weapon, scaled by GlobalROFScale; shells
		// fire at most once per interval.
		bool ready = time - this.m_lastFireTime > 1f / this.m_configAbility.RateOfFire * CombatWeapon.sm_configConsts.GlobalROFScale;
		if (ready)
		{
			this.m_lastFireTime += 1f / this.m_configAbility.RateOfFire * CombatWeapon.sm_configConsts.GlobalROFScale * UnityEngine.Random.Range(0.3f, 1f);
			if (this.m_lastFireTime < time)
			{
				this.m_lastFireTime = time;
			}
			GameObject poolObject = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(this.m_artilleryShellID);
			CombatArtilleryShell shell = poolObject.GetComponent<CombatArtilleryShell>();
			poolObject.transform.position = this.m_muzzle.transform.position;
			poolObject.transform.rotation = this.m_muzzle.transform.rotation;
			Vector3 artilleryTarget = this.m_artilleryTarget;
			// Each shell lands at a random point within ±EffectArea on x and z around the strike
			// centre, with its height snapped to the terrain there.
			artilleryTarget.x += UnityEngine.Random.Range(-this.m_configAbility.EffectArea, this.m_configAbility.EffectArea);
			artilleryTarget.z += UnityEngine.Random.Range(-this.m_configAbility.EffectArea, this.m_configAbility.EffectArea);
			artilleryTarget.y = SingletonMono<CombatTerrainRaycast>.Instance.GetHeight(artilleryTarget);
			// The shell has no owning unit, and its side comes from the host unit's Enemy flag.
			// Launch speed is the ability's Speed times 0.8–1.2.
			shell.Init(null, this.m_configWeapon, null, artilleryTarget, this.m_configAbility.Speed * UnityEngine.Random.Range(0.8f, 1.2f), Vector3.zero, this.m_artilleryShellID, CombatArtilleryShell.ArtilleryShellType.ArtilleryStrike, null, false, this.m_artilleryHostUnit.Enemy);
			SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.FireArtillery, 1f);
		}
	}

	/// <summary>
	/// Arms an artillery strike that FireArtillery carries out over EffectTime seconds. Init must
	/// have run with an Artillery weapon, because FireArtillery spawns from that pool.
	/// </summary>
	public void Bombard(Vector3 target, ConfigAbility configAbility, CombatUnit hostUnit)
	{
		this.m_artilleryFiring = true;
		this.m_artilleryTarget = target;
		this.m_artilleryHostUnit = hostUnit;
		this.m_configAbility = configAbility;
		this.m_artilleryStrikeEnd = Time.time + configAbility.EffectTime;
	}

	/// <summary>
	/// Launches one RPG rocket at targetUnit from this weapon's muzzle, but only when the owning
	/// unit has a primary weapon; that weapon's muzzle is handed to the rocket. First detaches this
	/// object from its parent, which in Unity keeps its world position.
	/// </summary>
	public void PrepareRPG(CombatUnit targetUnit, ConfigAbility configAbility)
	{
		if (this.m_unit.PrimaryWeapon != null)
		{
			this.m_configAbility = configAbility;
			base.transform.parent = null;
			GameObject poolObject = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(this.m_rocketID);
			CombatRocket rocket = poolObject.GetComponent<CombatRocket>();
			poolObject.transform.position = this.m_muzzle.transform.position;
			poolObject.transform.rotation = this.m_muzzle.transform.rotation;
			rocket.Init(null, this.m_configWeapon, targetUnit, this.m_configWeapon.Speed * UnityEngine.Random.Range(1f - this.m_configWeapon.SpeedRandomness, 1f + this.m_configWeapon.SpeedRandomness), this.m_rocketID, CombatRocket.CombatRocketType.RPG, this.m_unit.PrimaryWeapon.Muzzle, false);
		}
	}

	/// <summary>
	/// Detaches this object, then launches one gas canister shell at a ground position, passing the
	/// ability config on to the shell. Like the other one-shot launchers, it needs Init to have
	/// cached the Artillery pool.
	/// </summary>
	public void PrepareGC(Vector3 position, ConfigAbility configAbility, bool enemyAttacker)
	{
		this.m_configAbility = configAbility;
		base.transform.parent = null;
		GameObject poolObject = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(this.m_artilleryShellID);
		CombatArtilleryShell shell = poolObject.GetComponent<CombatArtilleryShell>();
		poolObject.transform.position = this.m_muzzle.transform.position;
		poolObject.transform.rotation = this.m_muzzle.transform.rotation;
		shell.Init(null, this.m_configWeapon, null, position, this.m_configWeapon.Speed * UnityEngine.Random.Range(1f - this.m_configWeapon.SpeedRandomness, 1f + this.m_configWeapon.SpeedRandomness), Vector3.zero, this.m_artilleryShellID, CombatArtilleryShell.ArtilleryShellType.GasCanister, configAbility, false, enemyAttacker);
	}

	/// <summary>
	/// Detaches this object and throws one Molotov shell at the target unit's current Position,
	/// with the unit also passed as the shell's target.
	/// </summary>
	public void PrepareMolotov(CombatUnit targetUnit, ConfigAbility configAbility, bool enemyAttacker)
	{
		this.m_configAbility = configAbility;
		base.transform.parent = null;
		GameObject poolObject = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(this.m_artilleryShellID);
		CombatArtilleryShell shell = poolObject.GetComponent<CombatArtilleryShell>();
		poolObject.transform.position = this.m_muzzle.transform.position;
		poolObject.transform.rotation = this.m_muzzle.transform.rotation;
		shell.Init(null, this.m_configWeapon, targetUnit, targetUnit.Position, this.m_configWeapon.Speed * UnityEngine.Random.Range(1f - this.m_configWeapon.SpeedRandomness, 1f + this.m_configWeapon.SpeedRandomness), Vector3.zero, this.m_artilleryShellID, CombatArtilleryShell.ArtilleryShellType.Molotov, configAbility, false, enemyAttacker);
	}

	/// <summary>
	/// Detaches this object and launches one scatter-mine shell toward a ground position, carrying
	/// the ability config to the shell.
	/// </summary>
	public void PrepareSM(Vector3 position, ConfigAbility configAbility, bool enemyAttacker)
	{
		this.m_configAbility = configAbility;
		base.transform.parent = null;
		GameObject poolObject = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(this.m_artilleryShellID);
		CombatArtilleryShell shell = poolObject.GetComponent<CombatArtilleryShell>();
		poolObject.transform.position = this.m_muzzle.transform.position;
		poolObject.transform.rotation = this.m_muzzle.transform.rotation;
		shell.Init(null, this.m_configWeapon, null, position, this.m_configWeapon.Speed * UnityEngine.Random.Range(1f - this.m_configWeapon.SpeedRandomness, 1f + this.m_configWeapon.SpeedRandomness), Vector3.zero, this.m_artilleryShellID, CombatArtilleryShell.ArtilleryShellType.ScatterMines, configAbility, false, enemyAttacker);
	}

	/// <summary>
	/// Releases one bomb with an initial velocity and no target point or launch speed. A horizontal
	/// jitter of up to 5 units is added, because insideUnitSphere has length at most 1. Bombers
	/// drop the Bomb type; any other plane type drops BombMolotov.
	/// </summary>
	public void DropBomb(Vector3 velocity, bool enemyAttacker, CombatPlane.PlaneType planeType)
	{
		GameObject poolObject = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(this.m_artilleryShellID);
		CombatArtilleryShell shell = poolObject.GetComponent<CombatArtilleryShell>();
		poolObject.transform.position = this.m_muzzle.transform.position;
		poolObject.transform.rotation = this.m_muzzle.transform.rotation;
		velocity += Extensions.x0z(UnityEngine.Random.insideUnitSphere) * 5f;
		CombatArtilleryShell.ArtilleryShellType thisArtilleryShellType = (planeType == CombatPlane.PlaneType.Bomber) ? CombatArtilleryShell.ArtilleryShellType.Bomb : CombatArtilleryShell.ArtilleryShellType.BombMolotov;
		shell.Init(null, this.m_configWeapon, null, Vector3.zero, 0f, velocity, this.m_artilleryShellID, thisArtilleryShellType, null, false, enemyAttacker);
	}
}
