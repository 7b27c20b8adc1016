/*
 * A stationary combat unit that is set up from a vehicle config and registers itself with the unit
 * manager, and also as HQ when its class is Hq. AddWeapon gives it weapons one at a time. Each
 * added weapon is spawned as a child object, registered with the manager and made the primary
 * weapon, and the bunker's attack range is then recomputed from it. OnDisable empties the weapon
 * list and unregisters the bunker, and Kill runs the base unit's two kill parts with a dimmed
 * flash between them.
 */
using UnityEngine;
using System.Collections.Generic;

public class CombatBunker : CombatUnit
{
  
  #region Unity Lifecycle

  protected override void Awake()
  {
    base.Awake();
  }

  /// <summary>
  /// Init must run before AddWeapon, because the range calculation reads m_configVehicle. The base
  /// Init() is called last, after type, health and registration are set.
  /// </summary>
  public void Init( ConfigVehicle configVehicle )
  {
    m_configVehicle = configVehicle;
    m_unitType = UnitType.Bunker;
    Health = configVehicle.Health;

    CombatUnitManager.Instance.RegisterBunker( this );
    if( configVehicle.Class == VehicleClass.Hq )
    {
      CombatUnitManager.Instance.RegisterHQ( this );
    }

    Init();
  }

  protected void OnDisable()
  {
    // Empties the weapon list by repeatedly removing its first entry until none remain.
    while( m_listAllWeapons.Count > 0 )
    {
      m_listAllWeapons.Remove( m_listAllWeapons[ 0 ] );
    }

    // Skips unregistering when the manager singleton has not been created.
    if( CombatUnitManager.Created )
    {
      CombatUnitManager.Instance.UnregisterBunker( this );
    }
  }
  #endregion

  public void AddWeapon( ConfigWeapon configWeapon, Transform turret, Transform turretActual, Transform muzzle )
  {
    GameObject go = Utilities.InstantiateAsset( UIPaths.COMBAT_PREFAB_WEAPONS + UIPaths.PrefabCombatWeapon, Vector3.zero, Quaternion.identity, true );
    CombatWeapon weapon = go.GetComponent< CombatWeapon >();
    weapon.gameObject.transform.position = transform.position;
    weapon.gameObject.transform.parent = transform;
    weapon.Init( configWeapon, turret, turretActual, muzzle );
    m_listAllWeapons.Add( weapon );
    CombatUnitManager.Instance.RegisterWeapon( weapon );
    // Each call replaces the primary weapon, so the most recently added weapon decides the range.
    m_primaryWeapon = weapon;

    if( m_primaryWeapon != null )
    {
      // Range grows with mounting height: the driver-adjusted weapon range plus Position.y times
      // the weapon's height multiplier, then scaled by the vehicle, boost, range-increase and
      // global factors. Example: range 20, y 5, multiplier 0.4 and all scales 1 gives 22.
      m_attackRange = ( CombatDriverStats.GetWeaponAttackRange( this, m_primaryWeapon.ConfigWeapon ) + Position.y * m_primaryWeapon.ConfigWeapon.AttackRangeHeightMultiplier ) * m_configVehicle.AttackRangeMultiplier * m_performanceBoost * m_rangeIncrease * ConfigConsts.Inst.GlobalRangeScale;
    }
    else
    {
      m_attackRange = ( ConfigConsts.Inst.DefaultAttackRange + Position.y * 1.0f ) * m_configVehicle.AttackRangeMultiplier * m_performanceBoost * m_rangeIncrease * ConfigConsts.Inst.GlobalRangeScale;
    }

    // Enemy bunkers use the AI range factor and friendly ones use the manager's lookout factor.
    if( Enemy )
    {
      m_attackRange *= ConfigData.Inst.Consts.AIRangeFactor;
    }
    else
    {
      m_attackRange *= CombatUnitManager.Instance.LookoutFactor;
    }
  }

  protected override void Update()
  {
    if( UnState == UnitState.Killed )
    {
      return;
    }

    base.Update();
  }
    
  protected override void FixedUpdate()
  {
    base.FixedUpdate();
  }

  public override void ShowAsSelected( bool show )
  {
    base.ShowAsSelected( show );
  }

  #region
  public override void Kill()
  {
    KillPart1();

    SetFlashMultiplier( 0.2f );

    KillPart2();
  }
  #endregion
}
