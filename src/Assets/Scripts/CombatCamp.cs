/*
 * A stationary unit that, depending on its config, spins a radar, launches drones at intervals
 * and, for defence-class camps, places one pooled obstacle. Init records the config, registers
 * with the unit manager (and as HQ for the Hq class), sets a zero attack range and spawns the
 * obstacle before calling the base Init. Drone launching runs in FixedUpdate. It reads the drone
 * cap from Opt0 and the delay between launches from Opt1 of the vehicle config, and it launches
 * only while the camp is alive.
 */
using UnityEngine;

public class CombatCamp : CombatUnit
{
  #region Cached inspector fields
  [SerializeField]
  private Transform m_radar;
  [SerializeField]
  private Transform m_droneSpawnPoint;
  [SerializeField]
  private Transform m_obstacleSpawnPoint;
  #endregion

  /// <summary>
  /// Game time after which the next drone may launch.
  /// </summary>
  private float m_nextDroneSpawnTime;
  /// <summary>
  /// Pool ID for the obstacle prefab, -1 until it is looked up, and cached so the pool lookup
  /// happens once.
  /// </summary>
  private int m_obstacleID = -1;

  #region Unity Lifecycle

  protected override void Awake()
  {
    base.Awake();
    m_nextDroneSpawnTime = Time.time + 10.0f; // delayed start
  }

  public void Init( ConfigVehicle configVehicle )
  {

    m_configVehicle = configVehicle;
    m_unitType = UnitType.Camp;
    Health = configVehicle.Health;
    // A camp gets no attack range of its own.
    m_attackRange = 0.0f;
    CombatUnitManager.Instance.RegisterCamp( this );
    if ( configVehicle.Class == VehicleClass.Hq )
    {
      CombatUnitManager.Instance.RegisterHQ( this );
    }

    if ( configVehicle.Class == VehicleClass.Defence && m_obstacleSpawnPoint != null )
    {
      SpawnObstacle();
    }

    Init();
  }

  protected void OnDisable()
  {
    if ( CombatUnitManager.Created )
    {
      CombatUnitManager.Instance.UnregisterCamp( this );
    }
  }

  protected override void Update()
  {
    if ( UnState == UnitState.Killed )
    {
      return;
    }

    if ( m_radar != null )
    {
      // Uses unscaled time, so the radar turns at 100 degrees per second whatever the time scale
      // is.
      m_radar.Rotate( 0, Time.unscaledDeltaTime * 100.0f, 0 );
    }
    base.Update();
  }

  protected override void FixedUpdate()
  {
    base.FixedUpdate();

    if ( m_droneSpawnPoint != null && UnState == UnitState.Alive && Time.time > m_nextDroneSpawnTime )
    {
      int numDrones = 0;
      // A missing or non-numeric Opt0 leaves numDrones at 0, so no drone launches while the
      // manager reports zero or more enemy drones.
      int.TryParse( ConfigVehicle.Opt0, out numDrones );

      // Launches at most one drone per physics step, and only while the enemy drone total is below
      // the cap. The timer resets only after a launch, so a full cap is rechecked every step.
      if ( CombatUnitManager.Instance.NumEnemyDrones < numDrones )
      {
        LaunchDrone( ConfigVehicle.DefaultWeapon, m_droneSpawnPoint.position, true );

        float time = 0;
        // An unparsable Opt1 gives a zero delay, so once below the cap another drone can launch on
        // the very next physics step.
        if ( !float.TryParse( ConfigVehicle.Opt1, out time ) )
        {
          time = 0.0f;
        }

        m_nextDroneSpawnTime = Time.time + time;
      }
    }
  }

  public override void ShowAsSelected(bool show)
  {
    base.ShowAsSelected(show);
  }

  public override void Kill()
  {
    KillPart1();

    SetFlashMultiplier(0.2f);

    KillPart2();
  }

  #endregion
  #region

  private void SpawnObstacle()
  {
    if ( string.IsNullOrEmpty( ConfigVehicle.DefaultWeapon ) )
    {
      return;
    }

    ConfigAbility ability = ConfigData.Inst.GetAbility( ConfigVehicle.DefaultWeapon );

    if ( m_obstacleID == -1 && ability != null && !string.IsNullOrEmpty( ability.Thing ) )
    {
      m_obstacleID = ObjectPoolManager.Instance.GetPoolID( null, UIPaths.COMBAT_PREFAB_WEAPONS + ability.Thing );
    }

    DebugUtils.DevAssert( m_obstacleID != -1, "obstacle id" );

    if ( m_obstacleID == -1 )
    {
      return;
    }

    Vector3 position = m_obstacleSpawnPoint.position;

    // Rolling mines are placed one unit above the spawn point.
    if ( ability.Type == AbilityType.RollingMine )
    {
      position.y++;
    }

    GameObject go = ObjectPoolManager.Instance.GetPoolObject( m_obstacleID );
    go.transform.position = position;
    go.GetComponent<CombatMine>().Init( m_obstacleID, ability, ability.EffectTime, ability.RangeMultiplier, Enemy, true );
    go.GetComponent<CombatMine>().Enemy = Enemy;
  }
  #endregion
}
