/*
 * A pooled barrel that arms after the ability's Speed in seconds. It then explodes when a live
 * non-drone unit of the opposing side comes within trigger distance, or, with the timer enabled,
 * once its randomized explode time passes. The explosion spawns an effect, hides the LED and
 * barrel, and schedules five Hit calls over seven seconds. Each Hit sets fire to newly reached
 * units in the effect area and damages every living unit caught so far. The object returns to its
 * pool ten seconds after the scanner loop ends.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

public class CombatExplosiveBarrel : MonoBehaviour
{
  #region Cached inspector fields

  [SerializeField]
  private GameObject m_killExplosion;
  [SerializeField]
  private bool m_enableTimer;
  [SerializeField]
  private float m_timer;
  [SerializeField]
  private GameObject m_LED;
  [SerializeField]
  private GameObject m_barrel;

  #endregion

  private int m_poolID;
  private bool m_enemy;
  /// <summary>
  /// Game time when the barrel arms. The LED colour is driven by the time left until this and until
  /// m_explodeTime.
  /// </summary>
  private float m_armedTime;
  private float m_explodeTime;
  private float m_waitTime;
  private ConfigAbility m_configAbility;
  private bool m_initialized;
  private bool m_exploded;
  private List< CombatUnit > m_enemies;
  private List< CombatUnit > m_unitsOnFire;

  public void Init( int poolID, ConfigAbility configAbility, bool enemy )
  {
    m_poolID = poolID;
    m_configAbility = configAbility;
    m_enemy = enemy;

    DebugUtils.Assert( m_LED != null, "must have LED" );
    m_waitTime = configAbility.Speed;

    m_armedTime = Time.time + m_waitTime;
    // Explode time is the armed time plus the inspector timer plus up to 3 s of random delay. For
    // example, armed at 10 with a timer of 5, it explodes between 15 and 18 when the timer is
    // enabled.
    m_explodeTime = m_armedTime + m_timer + Random.Range( 0.0f, 3.0f );

    StartCoroutine( TargetScanner() );
    m_initialized = true;
    m_exploded = false;
    // The fire list is reset on each Init so a pooled barrel does not carry burning units over
    // from an earlier use.
    m_unitsOnFire = new List< CombatUnit >();
    // A friendly barrel targets enemy units, and an enemy barrel targets friendly units.
    m_enemies = m_enemy ? CombatUnitManager.Instance.FriendlyUnits : CombatUnitManager.Instance.EnemyUnits;
    m_LED.SetActive( true );
    m_barrel.SetActive( true );
  }

  protected void Update()
  {
    if ( !m_initialized || m_exploded )
      return;

    m_LED.gameObject.GetComponent< Renderer >().material.color = Utilities.LED( m_armedTime - Time.time, m_explodeTime - Time.time );
  }

  private IEnumerator TargetScanner()
  {
    bool inRange = false;

    // Wait until armed        
    yield return new WaitForSeconds( m_waitTime );

    while( true )
    {
      // Scans every 0.3 s, and stops without exploding once combat is no longer ongoing.
      yield return new WaitForSeconds( 0.3f );

      if ( CombatMain.Instance.State != CombatMain.CombatState.Ongoing )
        break;

      foreach( CombatUnit target in m_enemies )
      {
        if ( transform.position.XZDistance( target.transform.position ) < m_configAbility.TriggerDistance && target.Type != UnitType.Drone && target.UnState == CombatUnit.UnitState.Alive )
        {
          inRange = true;
        }
      }

      if ( inRange || ( m_enableTimer && Time.time > m_explodeTime ) )
      {
        Vector3 pos = transform.position;
        // The effect is placed 0.7 above the terrain height at the barrel's position.
        pos.y = CombatTerrainRaycast.Instance.GetHeight( pos ) + 0.7f;

        if ( m_killExplosion != null )
        {
          Utilities.InstantiateDynamicObject( m_killExplosion, pos );
        }

        m_exploded = true;

        // Five Hits spaced 1.5 s apart, from 1 s to 7 s after the explosion.
        Invoke( "Hit", 1.0f );
        Invoke( "Hit", 2.5f );
        Invoke( "Hit", 4.0f );
        Invoke( "Hit", 5.5f );
        Invoke( "Hit", 7.0f );

        m_LED.SetActive( false );
        m_barrel.SetActive( false );

        break;
      }
    }

    Invoke( "Release", 10.0f );
  }

  protected void Hit()
  {
    List< CombatUnit > unitsInRange = new List< CombatUnit >();

    foreach( CombatUnit unit in m_enemies )
    {
      if ( transform.position.XZDistance( unit.transform.position ) < m_configAbility.EffectArea && unit.UnState == CombatUnit.UnitState.Alive && unit.ConfigVehicle.Class != VehicleClass.Defence && unit.Type != UnitType.Drone )
      {
        unitsInRange.Add( unit );
      }
    }

    // Except keeps only units that are not already burning, so each unit gets one fire effect even
    // though Hit runs five times.
    List< CombatUnit > newUnitsOnFire = unitsInRange.Except( m_unitsOnFire ).ToList();

    foreach( CombatUnit unit in newUnitsOnFire )
    {
      GameObject fireObject = Utilities.InstantiateDynamicAsset( UIPaths.COMBAT_PREFAB_PARTICLES + UIPaths.ParticlesFire, new Vector3( unit.UnitCenter.x, unit.UnitCenter.y + 5.0f, unit.UnitCenter.z ), Quaternion.identity );
      fireObject.GetComponent< AutoDestroyPS >().DestructTime = 10.0f;
      fireObject.transform.parent = unit.transform;
    }

    m_unitsOnFire.AddRange( newUnitsOnFire );

    // Damage goes to every unit set on fire so far while it is alive, including units that have
    // since left the effect area.
    foreach( CombatUnit unit in m_unitsOnFire )
    {
      if ( unit.UnState == CombatUnit.UnitState.Alive )
      {
        unit.SimpleDamage( m_configAbility.Effect );
      }
    }
  }

  protected void Release()
  {
    ObjectPoolManager.Instance.ReleasePoolObject( m_poolID, gameObject );
  }
}
