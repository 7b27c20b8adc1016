using System;



///===================================================
/// <summary>
/// Weapon configuration.
/// </summary>
[Serializable]
public class ConfigWeapon : ConfigIfc
{
	/// <summary>
	/// Constructor.
	/// </summary>
	public ConfigWeapon()
	{
	}

	/// <summary>
	/// Gets the iD.
	/// </summary>
	/// <value>The iD.</value>
	public string ID { get { return m_ID; } }

    /// <summary>
    /// Gets the type of the weapon.
    /// </summary>
    /// <value>The type of the weapon.</value>
    public WeaponType Type { get { return m_type; } }

    /// <summary>
    /// Gets the size of the weapon.
    /// </summary>
    /// <value>The size of the weapon.</value>
    public UnitSize Size { get { return m_size; } }

    /// <summary>
    /// Gets the DP.
    /// </summary>
    /// <value>The DP.</value>
    public float DPS { get { return m_dps; } }

    /// <summary>
    /// Gets the rate of fire.
    /// </summary>
    /// <value>The rate of fire.</value>
    public float RateOfFire { get { return m_rateOfFire; } }

    /// <summary>
    /// Gets the speed of the fire.
    /// </summary>
    /// <value>The speed.</value>
    public float Speed { get { return m_speed; } }

    /// <summary>
    /// Gets the speed randomness of the fire.
    /// </summary>
    /// <value>The speed randomness.</value>
    public float SpeedRandomness { get { return m_speedRandomness; } }

    /// <summary>
    /// Gets the turret speed.
    /// </summary>
    /// <value>The turret speed.</value>
    public float TurretSpeed { get { return m_turretSpeed; } }

    /// <summary>
    /// Gets the firing angle horizontal.
    /// </summary>
    /// <value>The firing angle H.</value>
    public float FiringAngleH { get { return m_firingAngleH; } }

    /// <summary>
    /// Gets the firing angle vertical.
    /// </summary>
    /// <value>The firing angle V.</value>
    public float FiringAngleV { get { return m_firingAngleV; } }

    /// <summary>
    /// Gets the turret max rotation vertical.
    /// </summary>
    /// <value>The turret max rot V.</value>
    public float TurretMaxRotV { get { return m_turretMaxRotV; } }

    /// <summary>
    /// Gets the hit distance.
    /// </summary>
    /// <value>The hit distance.</value>
    public float HitDistance { get { return m_hitDistance; } }

    /// <summary>
    /// Gets the hit force.
    /// </summary>
    /// <value>The hit force.</value>
    public float HitForce { get { return m_hitForce; } }

    /// <summary>
    /// Gets the hit area.
    /// </summary>
    /// <value>The hit area.</value>
    public float HitArea { get { return m_hitArea; } }

    /// <summary>
    /// Gets the penetration.
    /// </summary>
    /// <value>The penetration.</value>
    public float Penetration { get { return m_penetration; } }

    /// <summary>
    /// Gets the accuracy.
    /// </summary>
    /// <value>The accuracy.</value>
    public float Accuracy { get { return m_accuracy; } }

    /// <summary>
    /// Gets the minimum attack range.
    /// </summary>
    /// <value>The minimum attack range.</value>
    public float MinAttackRange { get { return m_minAttackRange; } }

    /// <summary>
    /// Gets the attack range.
    /// </summary>
    /// <value>The attack range.</value>
    public float AttackRange { get { return m_attackRange; } }

	/// <summary>
	/// Gets the attack range height multiplier.
	/// </summary>
	/// <value>The attack range height multiplier.</value>
	public float AttackRangeHeightMultiplier { get { return m_attackRangeHeightMultiplier; } }

    /// <summary>
    /// Gets the ammo.
    /// </summary>
    /// <value>The ammo.</value>
    public float Ammo { get { return m_ammo; } }

    /// <summary>
    /// Gets the size of the mag.
    /// </summary>
    /// <value>The size of the mag.</value>
    public float MagSize { get { return m_magSize; } }

    /// <summary>
    /// Gets the reload time.
    /// </summary>
    /// <value>The reload time.</value>
    public float ReloadTime { get { return m_reloadTime; } }

    /// <summary>
    /// Gets the x z random.
    /// </summary>
    /// <value>The x z random.</value>
    public float XZRandom { get { return m_xzRandom; } }

    /// <summary>
    /// Gets the max distance.
    /// </summary>
    /// <value>The max distance.</value>
    public float MaxDistance { get { return m_maxDistance; } }

    /// <summary>
    /// Gets a value indicating whether the turret can directly aim at the enemy.
    /// </summary>
    /// <value><c>false</c> if no tank coaxial machineguns; otherwise, <c>true</c>.</value>
    public bool TurretDirectAim { get { return m_turretDirectAim; } }

    /// <summary>
    /// Gets the optional parameter 0.
    /// </summary>
    /// <value>The option parameter.</value>
    public float Opt0 { get { return m_opt0; } }

    /// <summary>
    /// Gets the name of the turret.
    /// </summary>
	/// <value>The name of the turret.</value>
    public string TurretName { get { return m_turretName; } }

	/// <summary>
	/// Gets the name of the ammo prefab.
	/// </summary>
	/// <value>The name of the ammo prefab.</value>
    public string AmmoPrefabName { get { return m_ammoPrefabName; } }

    /// <summary>
    /// Gets the name of the muzzle flash.
    /// </summary>
	/// <value>The name of the muzzle flash.</value>
    public string MuzzleFlash { get { return m_muzzleFlash; } }

    /// <summary>
    /// Gets the name of the weapon type icon.
    /// </summary>
    /// <returns>The weapon type icon name.</returns>
    public string GetWeaponTypeIconName()
    {
        return UIPaths.IconWeaponTypeBase + m_type.ToString().ToLower();
    }



    #region values

    // unique (DB) identifier
    private string m_ID;


    /// <summary>
    /// These have no initializers, so the flag is false and the names are null until data sets
    /// them.
    /// </summary>
    private bool m_turretDirectAim;
    private string m_turretName;
    private string m_ammoPrefabName;
    private string m_muzzleFlash;

    /// <summary>
    /// Invalid marks a type or size that the data did not set.
    /// </summary>
    private WeaponType m_type = WeaponType.Invalid;
    private UnitSize m_size = UnitSize.Invalid;

    /// <summary>
    /// Every numeric weapon stat starts at -1. A -1 read at runtime means the data left it unset.
    /// </summary>
    private float m_dps = -1.0f;
    private float m_rateOfFire = -1.0f;
    private float m_speed = -1.0f;
    private float m_speedRandomness = -1.0f;
    private float m_turretSpeed = -1.0f;
    private float m_firingAngleH = -1.0f;
    private float m_firingAngleV = -1.0f;
    private float m_turretMaxRotV = -1.0f;
    private float m_hitDistance = -1.0f;
    private float m_hitForce = -1.0f;
    private float m_hitArea = -1.0f;
    private float m_penetration = -1.0f;
    private float m_accuracy = -1.0f;
    /// <summary>
    /// Min attack range and attack range are loaded separately. Nothing here checks that the
    /// minimum stays below the range.
    /// </summary>
    private float m_minAttackRange = -1.0f;
    private float m_attackRange = -1.0f;
    private float m_attackRangeHeightMultiplier = -1.0f;
    /// <summary>
    /// Ammo and magazine size are floats even though they count rounds.
    /// </summary>
    private float m_ammo = -1.0f;
    private float m_magSize = -1.0f;
    private float m_reloadTime = -1.0f;
    private float m_xzRandom = -1.0f;
    private float m_maxDistance = -1.0f;
    private float m_opt0 = -1.0f;
    #endregion
}
