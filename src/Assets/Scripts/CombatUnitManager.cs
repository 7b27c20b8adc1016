/*
 * Keeps the registry of combat units for one battle and runs the shared per-frame effects around
 * them. Units, weapons and combat areas register and unregister themselves here, and each unit
 * goes into its type list, the all-units list and a friendly or enemy list chosen by its Enemy
 * flag. Update grows and fades pooled blast-wave rings and smooths the lookout factor. FixedUpdate
 * sets that factor's target from lookout areas, spawns enemy-spawner markers shortly before their
 * time and drops old HQ attackers. Talk picks and throttles speech bubbles, and the HQ methods
 * pulse a screen vignette, record enemy-HQ attackers and kill an HQ whose health reaches zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CombatUnitManager : SingletonMono<CombatUnitManager>
{
    // Preloaded dynamic assets

    [SerializeField]
    private GameObject m_prefabRangeEffect;
    
    // Main units (control room, depot, etc)

    private CombatUnit m_friendlyHQ;
    private CombatUnit m_enemyHQ;
    /// <summary>
    /// Seconds a speech bubble stays up; Talk also uses it as the minimum gap between any two
    /// talks.
    /// </summary>
    private const float TalkDuration = 3.5f;
    
    // Range effects
    
    private CombatRangeEffect m_visibilityRange;
    
    private int m_numEnemyDrones;
    private int m_enemyScanPhase;
    private int m_attackRangeUpdatePhase;
    /// <summary>
    /// Same cycle length as the literal 8 that FixedUpdate uses to wrap m_attackRangeUpdateCount,
    /// so the count runs 0 to 7.
    /// </summary>
    public const int AttackRangeUpdatePhaseMax = 8;
    private int m_attackRangeUpdateCount;
    
    /// <summary>
    /// Held and swapped from outside through the FriendlyUnitRange and EnemyUnitRange properties.
    /// </summary>
    private CombatUnitRange m_friendlyUnitRange;
    private CombatUnitRange m_enemyUnitRange;
    private bool m_unitRangesDrawn = true;

    private CombatFOW m_fow;

    /// <summary>
    /// Current value of the HQ vignette tween, written by FriendlyHQDamageCallback; a new pulse may
    /// start only when this is below 0.1.
    /// </summary>
    private float m_friendlyHQDamage;

    /// <summary>
    /// Enemy-HQ attackers with the time of their latest hit; created in Start and pruned in
    /// FixedUpdate once the attacker is killed or has not hit for 10 seconds.
    /// </summary>
    private List<HQAttacker> m_enemyHQAttackers;
    
    /// <summary>
    /// Height added above the parent or impact point so the ring is drawn above the ground.
    /// </summary>
    private const float BlastWaveYDelta = 4.0f;
    
    public enum BlastWaveType
    {
        BlastWave,          // virus launcher impact
        EMP,                // EMP bomb impact
        SupplyDrop,         // supply drop call in
        PerformanceBoost,   // performance boost active ability
        AimedShot           // aimed shot active ability
    }
    
    public enum TalkMessage
    {
        UnitKilled,         // a unit got killed
        LotsOfDamage,       // unit is badly damaged
        Idle,               // unit has been idle a few secs
        Incoming,           // enemies incoming
        Drone,              // combat drone scan event
        ExplosiveDrone,     // combat drone scan event
        HqDamage            // pls sav hq
    }
    
    #region Units, etc.
    
    // All units

    private List<CombatVehicle> m_listAllVehicles = new List<CombatVehicle>();
    private List<CombatWeapon> m_listAllWeapons = new List<CombatWeapon>();
    
    private List<CombatVehicle> m_listFriendlyVehicles = new List<CombatVehicle>();
    private List<CombatVehicle> m_listEnemyVehicles = new List<CombatVehicle>();
    
    private List<CombatBunker> m_listAllBunkers = new List<CombatBunker>();
    private List<CombatBunker> m_listFriendlyBunkers = new List<CombatBunker>();
    private List<CombatBunker> m_listEnemyBunkers = new List<CombatBunker>();

    private List<CombatCamp> m_listAllCamps = new List<CombatCamp>();
    private List<CombatCamp> m_listFriendlyCamps = new List<CombatCamp>();
    private List<CombatCamp> m_listEnemyCamps = new List<CombatCamp>();
    
    private List<CombatUnit> m_listAllUnits = new List<CombatUnit>();
    private List<CombatUnit> m_listFriendlyUnits = new List<CombatUnit>();
    private List<CombatUnit> m_listEnemyUnits = new List<CombatUnit>();

    public List<CombatVehicle> AllVehicles { get { return m_listAllVehicles; } }
    public List<CombatVehicle> FriendlyVehicles { get { return m_listFriendlyVehicles; } }
    public List<CombatVehicle> EnemyVehicles { get { return m_listEnemyVehicles; } }
    
    public List<CombatCamp> AllCamps { get { return m_listAllCamps; } }

    public List<CombatUnit> AllUnits { get { return m_listAllUnits; } }
    public List<CombatUnit> FriendlyUnits { get { return m_listFriendlyUnits; } }
    public List<CombatUnit> EnemyUnits { get { return m_listEnemyUnits; } }

    /// <summary>
    /// Returns null when no enemy unit is in the Alive state.
    /// </summary>
    public CombatUnit FirstAliveEnemy { get { return m_listEnemyUnits.Find(u => u.UnState == CombatUnit.UnitState.Alive); } }
    
    // Combat areas

    private List<CombatArea> m_listCombatAreas = new List<CombatArea>();

    public List<CombatArea> AllCombatAreas { get { return m_listCombatAreas; } }
    
    #endregion

    #region Main units (control room etc)
    
    public CombatUnit FriendlyHQ { get { return m_friendlyHQ; } }
    public CombatUnit EnemyHQ { get { return m_enemyHQ; } }
    
    #endregion
    
    #region Range effects handling

    public CombatRangeEffect VisibilityRange { get { return m_visibilityRange; } }
    
    public int NumEnemyDrones { get { return m_numEnemyDrones;} set { m_numEnemyDrones = value; } }
    public int EnemyScanPhase { get { return m_enemyScanPhase; } set { m_enemyScanPhase = value; } }
    public int AttackRangeUpdatePhase { get { return m_attackRangeUpdatePhase;} set { m_attackRangeUpdatePhase = value; } }
    public int AttackRangeUpdateCount { get { return m_attackRangeUpdateCount; } }
    
    public CombatUnitRange FriendlyUnitRange { get { return m_friendlyUnitRange;} set { m_friendlyUnitRange = value; } }
    public CombatUnitRange EnemyUnitRange { get { return m_enemyUnitRange; } set { m_enemyUnitRange = value; } }
    public bool UnitRangesDrawn { get { return m_unitRangesDrawn; } set { m_unitRangesDrawn = value; } }
    
    public CombatFOW FOW { get { return m_fow; } set { m_fow = value; } }

    #endregion

    #region Lookout handling
    
    /// <summary>
    /// Smoothed value read through LookoutFactor; Update moves it toward m_lookoutFactorTarget,
    /// which FixedUpdate sets.
    /// </summary>
    private float m_lookoutFactor = 1;
    public float LookoutFactor {  get { return m_lookoutFactor; } }
    private float m_lookoutFactorTarget = 1;
    
    #endregion
    
    #region Blast waves
    
    /// <summary>
    /// Rings still growing; each comes from the object pool under m_blastWaveID and goes back to it
    /// once it passes KillSize.
    /// </summary>
    private List<CombatRangeEffect> m_blastWaves = new List<CombatRangeEffect>();
    private int m_blastWaveID;

    #endregion
    
    /// <summary>
    /// Calls the singleton base Awake first, then asserts the serialized prefab is set and clears
    /// the cached materials so they start out null.
    /// </summary>
    protected void Awake()
    {
        base.Awake();
        DebugUtils.Assert(m_prefabRangeEffect, "no range effect");
        m_friendlyTargetHelperMat = null;
        m_enemyTargetHelperMat = null;
        m_friendlySelectHelperMat = null;
        m_friendlyTargetReticleMat = null;
        m_brakelightForwardMat = null;
        m_brakelightReverseMat = null;
    }

    // Use this for initialization
    protected void Start()
    {
        // The pool ID must be fetched here, before any AddBlastWave call, because both
        // AddBlastWave and Update use it to get and release ring objects.
        m_blastWaveID = SingletonMono<ObjectPoolManager>.Instance.GetPoolID(m_prefabRangeEffect);
        // Created here rather than at declaration, so RegisterEnemySpawner and FixedUpdate's
        // spawner loop depend on Start having run.
        m_enemySpawners = new List<EnemySpawner>();
        
        m_friendlyHQDamage = 0;
        m_enemyHQAttackers = new List<HQAttacker>();
    }
    
    #region Unit adding/removing
    
    /// <summary>
    /// Adds the vehicle to three lists: all vehicles, all units, and the vehicle and unit lists of
    /// its side. Enemy must be the same when the vehicle is unregistered, or the side lists keep a
    /// stale entry.
    /// </summary>
    public void RegisterVehicle(CombatVehicle vehicle)
    {
        m_listAllVehicles.Add(vehicle);
        m_listAllUnits.Add(vehicle);
        if (vehicle.Enemy)
        {
            m_listEnemyVehicles.Add(vehicle);
            m_listEnemyUnits.Add(vehicle);
        }
        else
        {
            m_listFriendlyVehicles.Add(vehicle);
            m_listFriendlyUnits.Add(vehicle);
        }   
    }

    /// <summary>
    /// Reverses RegisterVehicle. The side is read from Enemy again, and List.Remove silently does
    /// nothing for a vehicle that was never added.
    /// </summary>
    public void UnregisterVehicle(CombatVehicle vehicle)
    {
        if (vehicle.Enemy)
        {
            m_listEnemyVehicles.Remove(vehicle);
            m_listEnemyUnits.Remove(vehicle);
        }
        else
        {
            m_listFriendlyVehicles.Remove(vehicle);
            m_listFriendlyUnits.Remove(vehicle);
        }
        
        m_listAllVehicles.Remove(vehicle);
        m_listAllUnits.Remove(vehicle);
    }

    /// <summary>
    /// Same three-way filing as RegisterVehicle, but into the bunker lists.
    /// </summary>
    public void RegisterBunker(CombatBunker bunker)
    {
        m_listAllBunkers.Add(bunker);
        m_listAllUnits.Add(bunker);
        if (bunker.Enemy)
        {
            m_listEnemyBunkers.Add(bunker);
            m_listEnemyUnits.Add(bunker);
        }
        else
        {
            m_listFriendlyBunkers.Add(bunker);
            m_listFriendlyUnits.Add(bunker);
        }
    }
    
    public void UnregisterBunker(CombatBunker bunker)
    {
        if (bunker.Enemy)
        {
            m_listEnemyBunkers.Remove(bunker);
            m_listEnemyUnits.Remove(bunker);
        }
        else
        {
            m_listFriendlyBunkers.Remove(bunker);
            m_listFriendlyUnits.Remove(bunker);
        }
        
        m_listAllBunkers.Remove(bunker);
        m_listAllUnits.Remove(bunker);
    }

    /// <summary>
    /// Same three-way filing as RegisterVehicle, but into the camp lists.
    /// </summary>
    public void RegisterCamp(CombatCamp camp)
    {
        m_listAllCamps.Add(camp);
        m_listAllUnits.Add(camp);
        if (camp.Enemy)
        {
            m_listEnemyCamps.Add(camp);
            m_listEnemyUnits.Add(camp);
        }
        else
        {
            m_listFriendlyCamps.Add(camp);
            m_listFriendlyUnits.Add(camp);
        }
    }
    
    public void UnregisterCamp(CombatCamp camp)
    {
        if (camp.Enemy)
        {
            m_listEnemyCamps.Remove(camp);
            m_listEnemyUnits.Remove(camp);
        }
        else
        {
            m_listFriendlyCamps.Remove(camp);
            m_listFriendlyUnits.Remove(camp);
        }
        
        m_listAllCamps.Remove(camp);
        m_listAllUnits.Remove(camp);
    }
    
    /// <summary>
    /// Weapons are kept in one flat list with no split by side.
    /// </summary>
    public void RegisterWeapon(CombatWeapon weapon)
    {
        m_listAllWeapons.Add(weapon);
    }
    
    public void UnregisterWeapon(CombatWeapon weapon)
    {
        m_listAllWeapons.Remove(weapon);
    }
    
    /// <summary>
    /// Combat areas are scanned each FixedUpdate for lookout areas, so registering one can change
    /// the lookout factor target.
    /// </summary>
    public void RegisterCombatArea(CombatArea area)
    {
        m_listCombatAreas.Add(area);
    }

    public void UnregisterCombatArea(CombatArea area)
    {
        m_listCombatAreas.Remove(area);
    }
    
    #endregion

    #region Initialization

    /// <summary>
    /// Creates the single visibility ring straight from the prefab rather than from the pool, marks
    /// it as a dynamic object and leaves it inactive until something shows it.
    /// </summary>
    public void Init()
    {
        // Instantiate visibility circle

        GameObject range = Instantiate(m_prefabRangeEffect);
        DebugUtils.Assert(range, "range effect");
        m_visibilityRange = range.GetComponent<CombatRangeEffect>();
        DebugUtils.Assert(m_visibilityRange, "CombatRangeEffect");
        Utilities.ConvertToDynamicObject(m_visibilityRange.gameObject.transform);
        m_visibilityRange.Init(RangeEffectType.RangeVisibility);
        m_visibilityRange.gameObject.SetActive(false);
    }

    #endregion
    
    #region Update
    
    /// <summary>
    /// Runs once per rendered frame and advances each blast wave and the lookout smoothing.
    /// </summary>
    protected void Update()
    {
        // Update blast waves

        for (int i = m_blastWaves.Count - 1; i >= 0; --i)
        {
            Vector3 newScale = m_blastWaves[i].transform.localScale;
            // Scale grows geometrically by Speed on each Update call, not by elapsed time.
            // Starting at 3, a ring with Speed 1.06 reaches size 30 after about 40 calls, and one
            // with 1.04 after about 59.
            newScale.x *= m_blastWaves[i].Speed;
            newScale.z *= m_blastWaves[i].Speed;
            m_blastWaves[i].transform.localScale = newScale;

            // A ring with a parent follows it each frame, staying BlastWaveYDelta above it.
            if (m_blastWaves[i].Parent != null)
            {
                m_blastWaves[i].transform.position = new Vector3(m_blastWaves[i].Parent.position.x,
                    m_blastWaves[i].Parent.position.y + BlastWaveYDelta,
                    m_blastWaves[i].Parent.position.z);
            }
            
            // Alpha fades linearly from FadeAlphaStart to 0 between FadeStart and KillSize. With
            // range 30 the fade starts at 18, so at scale 24 t is 0.5 and a BlastWave ring's 0.06
            // alpha becomes 0.03.
            if (newScale.x > m_blastWaves[i].FadeStart)
            {
                m_blastWaves[i].SetColorTintAlpha(Mathf.Lerp(m_blastWaves[i].FadeAlphaStart, 0, (newScale.x - m_blastWaves[i].FadeStart) / (m_blastWaves[i].KillSize - m_blastWaves[i].FadeStart)));
            }
            
            // Past KillSize the ring goes back to the pool and leaves the list; the alpha set just
            // above is irrelevant by then.
            if (newScale.x > m_blastWaves[i].KillSize)
            {
                SingletonMono<ObjectPoolManager>.Instance.ReleasePoolObject(m_blastWaveID, m_blastWaves[i].gameObject);
                m_blastWaves.RemoveAt(i);
                continue;
            }   
        }
        
        // Update lookout factor (reduces old weapon factor if not close enough to lookout)
        
        const float SmoothAmount = 1.3f;
        // Exponential smoothing toward the target: at 60 fps the blend is about 0.0217, so a
        // factor of 1 heading for a target of 2 becomes about 1.0217 after one frame.
        float blendFactor = (Time.deltaTime * SmoothAmount);
        m_lookoutFactor = (m_lookoutFactorTarget * blendFactor) + (m_lookoutFactor * (1 - blendFactor));
    }
    
    /// <summary>
    /// Runs on the physics step and drives the attack-range counter, the lookout target, pending
    /// enemy spawners and HQ-attacker expiry.
    /// </summary>
    protected void FixedUpdate()
    {
        // Update attack range update phase

        m_attackRangeUpdateCount = (m_attackRangeUpdateCount + 1) % 8;

        // Set lookout factor target
        
        bool lookout = false;
        // Only Lookout areas count. Any one of them holding at least one unit and no enemies is
        // enough to turn the lookout bonus on.
        for (int i = 0; i < m_listCombatAreas.Count; ++i)
        {
            if (m_listCombatAreas[i].Type != CombatArea.CombatAreaType.Lookout)
            {
                continue;
            }
            
            // Test if we are relevant
            
            if (m_listCombatAreas[i].Units.Count > 0 && m_listCombatAreas[i].Enemies.Count == 0)
            {
                lookout = true;
            }
        }
        
        // With no qualifying area the target falls back to 1, which Update's smoothing treats as
        // no change to the factor.
        m_lookoutFactorTarget = (lookout) ? ConfigManager.Instance.ConfigData.Consts.LookoutMultiplier : 1.0f;

        if ( m_enemySpawners != null )
        {
            // Backward loop because entries are removed while iterating.
            for (int i = m_enemySpawners.Count - 1; i >= 0; --i )
            {
                // Fires once a spawn is less than 6 seconds away; spawn times already in the past
                // also pass.
                if (m_enemySpawners[i].spawnTime - Time.time < 6f)
                {
                    GameObject enemy = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatEnemySpawner, Vector3.zero, Quaternion.identity);
                    CombatEnemySpawner spawner = enemy.GetComponent<CombatEnemySpawner>();
                    if ( spawner != null)
                    {
                        spawner.Init(m_enemySpawners[i].position, m_enemySpawners[i].spawnTime);
                    }
                    // The entry is removed even when the instantiated object has no
                    // CombatEnemySpawner component, so each registered spawn makes at most one
                    // marker.
                    m_enemySpawners.RemoveAt(i);
                }
            }
        }

        for ( int i = m_enemyHQAttackers.Count - 1; i >= 0; --i )
        {
            // An attacker drops out when killed or 10 seconds after its last hit; EnemyHQDamage
            // refreshes attackTime on each new hit.
            if (m_enemyHQAttackers[i].attacker.UnState == CombatUnit.UnitState.Killed || Time.time - m_enemyHQAttackers[i].attackTime > 10f)
            {
                m_enemyHQAttackers.RemoveAt(i);
            }
        }
    }   

    #endregion

    #region Blast waves
    
    /// <summary>
    /// Takes a pooled ring, places it at the parent's position if a parent is given and otherwise
    /// at the passed position, and sets its size limits, tint and growth rate by type. Because
    /// every ring starts at scale 3, a range of 3 or less ends it on the first Update.
    /// </summary>
    public void AddBlastWave(Transform parent, Vector3 position, BlastWaveType blastWaveType, float range)
    {
        GameObject blastWaveGO = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(m_blastWaveID);
        // Scale must be reset because a pooled object keeps the scale it had when it was released.
        blastWaveGO.transform.localScale = new Vector3(3.0f, 1.0f, 3.0f);
       
        CombatRangeEffect blastWave = blastWaveGO.GetComponent<CombatRangeEffect>();
        blastWave.Init(RangeEffectType.BlastWave);
        blastWave.Parent = parent;
        
        if (parent != null)
        {
            position = parent.position;
        }
        
        position.y += BlastWaveYDelta;
        
        blastWaveGO.transform.position = position;

        // Every type fades from 60% of range and dies at range. The types differ only in tint and
        // Speed, and BlastWave grows fastest at 1.06.
        switch (blastWaveType)
        {
            case BlastWaveType.BlastWave:
                blastWave.KillSize = range;
                blastWave.FadeStart = range * 0.6f;
                blastWave.SetColorTint(new Color(1.0f, 1.0f, 1.0f, 0.06f));
                blastWave.Speed = 1.06f;
                break;
            case BlastWaveType.EMP:
                blastWave.KillSize = range;
                blastWave.FadeStart = range * 0.6f;
                blastWave.SetColorTint(new Color(0.1f, 0.2f, 0.7f, 0.28f));
                blastWave.Speed = 1.04f;
                break;
            case BlastWaveType.SupplyDrop:
                blastWave.KillSize = range;
                blastWave.FadeStart = range * 0.6f;
                blastWave.SetColorTint(new Color(0.1f, 0.7f, 0.2f, 0.28f));
                blastWave.Speed = 1.04f;
                break;
            case BlastWaveType.AimedShot:
            case BlastWaveType.PerformanceBoost:
                blastWave.KillSize = range;
                blastWave.FadeStart = range * 0.6f;
                blastWave.SetColorTint(new Color(0.1f, 0.7f, 0.8f, 0.2f));
                blastWave.Speed = 1.04f;
                break;
        }
        
        // Captured after the tint is set so Update's fade starts from this type's own alpha.
        blastWave.FadeAlphaStart = blastWave.GetColorTint().a;

        m_blastWaves.Add(blastWave);
    }

    #endregion

    #region Killing units

    /// <summary>
    /// Starts the coroutine by name, which kills the given units one at a time instead of all at
    /// once.
    /// </summary>
    public void DestroyUnits(List<CombatUnit> units)
    {
        StartCoroutine("UnitKiller", units);
    }

    System.Collections.IEnumerator UnitKiller(List<CombatUnit> units)
    {
        bool goOn = false;

        // Counts alive, non-null units up front so the kills spread over about two seconds in
        // total.
        float unitCount = 0;

        foreach (var unit in units)
        {
            if (unit != null && unit.UnState == CombatUnit.UnitState.Alive)
            {
                unitCount++;
            }
        }

        // With 4 alive units the delay is 0.5 seconds, so the kills land roughly 0, 0.5, 1.0 and
        // 1.5 seconds after the start.
        float delay = 2f / unitCount;

        do
        {
            goOn = false;

            // Each pass kills only the first unit still alive and then waits; a unit killed by
            // other means in between is skipped.
            foreach (var unit in units)
            {
                if (unit != null && unit.UnState == CombatUnit.UnitState.Alive)
                {
                    unit.Kill();
                    goOn = true;
                    break;
                }
            }

            // The wait also follows the last pass, the one that found nothing alive, before the
            // loop ends.
            yield return new WaitForSeconds(delay);

        } while (units != null && goOn);
    }
    
    /// <summary>
    /// Kills every alive bunker of the chosen side immediately, with no staggering.
    /// </summary>
    public void DestroyBunkers(bool enemy)
    {
        List<CombatBunker> bunkers = (enemy ? m_listEnemyBunkers : m_listFriendlyBunkers);
        
        foreach (var bunker in bunkers)
        {
            if (bunker.UnState == CombatUnit.UnitState.Alive)
            {
                bunker.Kill();
            }
        }
    }

    /// <summary>
    /// Kills every alive camp of the chosen side immediately, with no staggering.
    /// </summary>
    public void DestroyCamps(bool enemy)
    {
        List<CombatCamp> camps = (enemy ? m_listEnemyCamps : m_listFriendlyCamps);

        foreach (var camp in camps)
        {
            if (camp.UnState == CombatUnit.UnitState.Alive)
            {
                camp.Kill();
            }
        }
    }

    #endregion

    #region Talking

    /// <summary>
    /// Friendly units mapped to the Idle and LotsOfDamage messages they have already said; each of
    /// those lines plays at most once per unit.
    /// </summary>
    private Dictionary<CombatUnit, List<TalkMessage>> m_talks = new Dictionary<CombatUnit, List<TalkMessage>>();
    /// <summary>
    /// Rotating pool of friendly vehicles to speak for enemy-side events; GetTalkVehicle refills it
    /// from FriendlyVehicles once it is empty.
    /// </summary>
    private List<CombatVehicle> m_talkVehicles;
    /// <summary>
    /// Last time each message type was shown, used for the 5 second cooldown per message.
    /// </summary>
    private Dictionary<TalkMessage, float> m_talkTimes = new Dictionary<TalkMessage, float>();
    /// <summary>
    /// Starts at float.MinValue so the first talk always clears the TalkDuration gap.
    /// </summary>
    private float m_lastTalkTime = float.MinValue;

    /// <summary>
    /// Shows at most one speech bubble. It is gated by combat state and player level, a global 3.5
    /// second gap, a 5 second cooldown per message and a one-in-seven roll. For enemy events the
    /// speaker is swapped for a friendly vehicle from GetTalkVehicle.
    /// </summary>
    public void Talk(CombatUnit unit, TalkMessage msg)
    {
        bool talk = false;
        bool nope = false;
        List<TalkMessage> talksList = null;
        string talkStr = string.Empty;
        // A message never shown gets float.MinValue from GetTalkTime, which makes this very large
        // and passes every 5 second check.
        float talkProm = Time.time - GetTalkTime(msg);
        // Integer Random.Range excludes its upper bound, so 0 to 6 gives a one-in-seven chance and
        // 0 to 1 a 50% chance.
        bool talkChance = UnityEngine.Random.Range(0, 7) == 0;
        bool useDriverLine = UnityEngine.Random.Range(0, 2) == 0;

        if ( CombatMain.Instance.State != CombatMain.CombatState.Ongoing || StateData.Inst.Level < ConfigConsts.Inst.MinLevelCombatTalk )
        {
            return;
        }

        // Don't talk again while the last talk is still shown
        if (Time.time - m_lastTalkTime < TalkDuration)
        {   
            return;
        }

        StateDriver driver = null;
        if ( unit.StateVehicle != null )
        {
            // Only units with a state vehicle can have a driver.
            driver = StateConvoy.Inst.GetDriverForVehicleUID(unit.StateVehicle.ID);
        }

        // Turning useDriverLine off here is what keeps the driver.DriverID uses below from reading
        // a missing driver.
        if ( driver == null || String.IsNullOrEmpty(driver.DriverID) )
        {
            useDriverLine = false;
        }

        switch ( msg )
        {
            case TalkMessage.UnitKilled:
                // Talk if this message was not used for more than 5 seconds
                if ( talkProm > 5f && talkChance && unit.Enemy )
                {
                    unit = GetTalkVehicle();
                    if ( unit != null )
                    {
                        talk = true;
                        //  LS: tr.talk.enemy_kill.gun_corps.0
                        if ( useDriverLine )
                        {
                            // A driver key such as the one noted above; if the localization table
                            // lacks it, the generic key below is used instead.
                            talkStr = "tr.talk.enemy_kill." + driver.DriverID + "." + UnityEngine.Random.Range(0, 2).ToString();
                        }

                        if ( !useDriverLine || !LS.IsValidKey(talkStr) )
                        {
                            // Generic fallback picks one of four keys, suffix 0 to 3.
                            talkStr = "tr.talk.enemy_kill" + UnityEngine.Random.Range(0, 4).ToString();
                        }
                    }
                }
                break;
            case TalkMessage.Idle:
                // Talk if this message was not used for more than 5 seconds and more than 5 seconds since this unit talked
                if (!unit.Enemy && talkProm > 5f && talkChance && (Time.time - unit.LastTalkTime) > 5f)
                {
                    // GetTalksList returns true when this unit has already said Idle, which blocks
                    // it from saying it again.
                    nope = GetTalksList(unit, msg, out talksList);
                    if (!nope)
                    {
                        talk = true;
                        if ( useDriverLine )
                        {
                            talkStr = "tr.talk.idle." + driver.DriverID + "." + UnityEngine.Random.Range(0, 2).ToString();
                        }

                        if ( !useDriverLine || !LS.IsValidKey(talkStr) )
                        {
                            // Idle has five generic variants, suffix 0 to 4.
                            talkStr = "tr.talk.idle" + UnityEngine.Random.Range(0, 5).ToString();
                        }
                    }
                }
                break;
            case TalkMessage.LotsOfDamage:
                // Talk if this message was not used for more than 5 seconds and more than 5 seconds since this unit talked
                if (talkProm > 5f && talkChance)
                {
                    // Damage to an enemy unit is voiced by a friendly vehicle. Damage to a
                    // friendly vehicle is voiced by that vehicle itself, once, and only if it has
                    // not talked in the last 5 seconds.
                    if (unit.Enemy)
                    {
                        unit = GetTalkVehicle();
                        if (unit != null)
                        {
                            talk = true;
                            talkStr = "tr.talk.enemy_damage" + UnityEngine.Random.Range(0, 4).ToString();
                        }
                    }
                    else if (unit.Type == UnitType.Vehicle && (Time.time - unit.LastTalkTime) > 5f)
                    {
                        nope = GetTalksList(unit, msg, out talksList);
                        if (!nope)
                        {
                            talk = true;
                            talkStr = "tr.talk.damage" + UnityEngine.Random.Range(0, 5).ToString();
                        }
                    }
                }
                break;
            case TalkMessage.Incoming:
                // Talk if this message was not used for more than 5 seconds
                if (talkProm > 5f && talkChance && unit.Enemy)
                {
                    unit = GetTalkVehicle();
                    if (unit != null)
                    {
                        talk = true;
                        talkStr = "tr.talk.incoming" + UnityEngine.Random.Range(0, 4).ToString();
                    }
                }
                break;
            case TalkMessage.Drone:
                // Talk if this message was not used for more than 5 seconds
                if (talkProm > 5f && talkChance && unit.Enemy)
                {
                    unit = GetTalkVehicle();
                    if (unit != null)
                    {
                        talk = true;
                        talkStr = "tr.talk.drone" + UnityEngine.Random.Range(0, 4).ToString();
                    }
                }
                break;
            case TalkMessage.ExplosiveDrone:
                // Talk if this message was not used for more than 5 seconds
                if (talkProm > 5f && talkChance && unit.Enemy)
                {
                    unit = GetTalkVehicle();
                    if (unit != null)
                    {
                        talk = true;
                        talkStr = "tr.talk.expdrone" + UnityEngine.Random.Range(0, 4).ToString();
                    }
                }
                break;
            // Unlike the other enemy-event messages, this one does not check unit.Enemy; any
            // caller gets a friendly speaker.
            case TalkMessage.HqDamage:
                // Talk if this message was not used for more than 5 seconds
                if (talkProm > 5f && talkChance)
                {
                    unit = GetTalkVehicle();
                    if (unit != null)
                    {
                        talk = true;
                        talkStr = "tr.talk.hqdamage" + UnityEngine.Random.Range(0, 4).ToString();
                    }
                }
                break;
        }

        if (talk)
        {
            int poolId;
            // The bubble comes from the pool, and its pool ID goes into Init along with the
            // duration and text key.
            GameObject talkObj = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatTalk, out poolId);
            talkObj.GetComponent<CombatUIWorldspaceIcon>().Init(unit, TalkDuration, poolId, 0, talkStr);
            talkObj.GetComponent<CombatUIWorldspaceIcon>().ShowDriver(unit);
            // All three timestamps are updated together: the per-message cooldown, the speaker's
            // own cooldown and the global gap.
            m_talkTimes[msg] = Time.time;
            unit.LastTalkTime = Time.time;
            m_lastTalkTime = Time.time;
        }

        // talksList is only non-null on the Idle and friendly LotsOfDamage paths, so only those
        // record the message as said.
        if (talk && !nope && talksList != null)
        {
            talksList.Add(msg);
        }
    }

    /// <summary>
    /// Creates an empty history for a unit seen for the first time and returns whether msg is
    /// already in it.
    /// </summary>
    private bool GetTalksList(CombatUnit unit, TalkMessage msg, out List<TalkMessage> talksList)
    {
        if (!m_talks.TryGetValue(unit, out talksList))
        {
            talksList = new List<TalkMessage>();
            m_talks[unit] = talksList;
        }

        return (talksList.IndexOf(msg) != -1);
    }

    private float GetTalkTime(TalkMessage msg)
    {
        float value;

        if (m_talkTimes.TryGetValue(msg, out value))
        {
            return value;
        }

        return float.MinValue;
    }

    /// <summary>
    /// Picks a friendly vehicle that has not talked for over 5 seconds and prefers one whose
    /// position passes the visibility test. The chosen vehicle leaves the rotation, so repeat calls
    /// cycle through the vehicles before any speaks twice. Returns null when none qualifies.
    /// </summary>
    private CombatUnit GetTalkVehicle()
    {
        CombatUnit anyTalker = null;
        CombatUnit visibleTalker = null;

        if (m_talkVehicles == null || m_talkVehicles.Count == 0)
        {
            // Snapshot copy, so removing talkers here leaves the registered FriendlyVehicles list
            // untouched.
            m_talkVehicles = new List<CombatVehicle>(SingletonMono<CombatUnitManager>.Instance.FriendlyVehicles);
        }

        for (int i = m_talkVehicles.Count - 1; i >= 0; --i)
        {
            CombatUnit u = m_talkVehicles[i];

            // Dead vehicles are pruned for good from this snapshot.
            if (u.UnState != CombatUnit.UnitState.Alive)
            {
                m_talkVehicles.RemoveAt(i);
                continue;
            }

            // Because the loop runs backward, the candidate nearest the front of the list wins in
            // each category.
            if (Time.time - u.LastTalkTime > 5f)
            {
                // see if this can be used
                anyTalker = u;

                if (Utilities.PositionVisible(u.transform.position, 0.3f))
                {
                    visibleTalker = u;
                }
            }
        }

        CombatUnit talker = (visibleTalker != null ? visibleTalker : anyTalker);
        if (talker != null)
        {
            // Removing the talker is what makes the rotation advance; once the list is empty, the
            // next call refills it.
            m_talkVehicles.Remove(talker as CombatVehicle);
        }

        return talker;
    }

    #endregion

    #region HQ handling

    public List<HQAttacker> EnemyHQAttackers { get { return m_enemyHQAttackers; } }

    /// <summary>
    /// Only one HQ per side is expected; a second registration trips the dev assert and then
    /// replaces the first anyway.
    /// </summary>
    public void RegisterHQ(CombatUnit unit)
    {
        if (unit.Enemy)
        {
            DebugUtils.DevAssert(m_enemyHQ == null, "Enemy HQ already registered");
            m_enemyHQ = unit;
        }
        else
        {
            DebugUtils.DevAssert(m_friendlyHQ == null, "Friendly HQ already registered");
            m_friendlyHQ = unit;
        }
    }

    /// <summary>
    /// Called after the battle is built so each friendly vehicle can apply its starting damage.
    /// </summary>
    public void PostBuildInit()
    {
        foreach ( var v in m_listFriendlyVehicles )
        {
            v.SetInitialDamage();
        }
    }

    /// <summary>
    /// A pending spawn; FixedUpdate turns it into a marker object once it is less than 6 seconds
    /// away.
    /// </summary>
    public class EnemySpawner
    {
        public Vector3 position;
        public float   spawnTime;
    }

    private List<EnemySpawner> m_enemySpawners;
    public void RegisterEnemySpawner(Vector3 pos, float spawnTime)
    {
        EnemySpawner spawner = new EnemySpawner();
        spawner.position = pos;
        spawner.spawnTime = spawnTime;
        // Throws if called before Start, because Start creates this list.
        m_enemySpawners.Add(spawner);
    }

    /// <summary>
    /// On normal damage, pulses the camera vignette only when the HQ is off screen and no earlier
    /// pulse is still above 0.1. On any call, kills the HQ once its health is zero or below and it
    /// is still alive.
    /// </summary>
    public void FriendlyHQDamage(bool killDamage = false)
    {
        if (!killDamage && m_friendlyHQ != null && m_friendlyHQDamage < 0.1f )
        {
            // Cancels running tweens on this object so a new pulse replaces an old one instead of
            // stacking.
            LeanTween.cancel(gameObject);

            if (!Utilities.PositionVisible(m_friendlyHQ.transform.position, 0.15f))
            {
                // Tweens 0 to 2.5 over 0.2 seconds and ping-pongs once, so the vignette rises and
                // returns to 0, with m_friendlyHQDamage following it.
                LeanTween.value(gameObject, FriendlyHQDamageCallback, 0f, 2.5f, 0.2f).setLoopPingPong(1).setEase(LeanTweenType.easeInOutQuad);
            }
        }

        if ( m_friendlyHQ != null && m_friendlyHQ.Health <= 0f && m_friendlyHQ.UnState == CombatUnit.UnitState.Alive ) 
        {
            m_friendlyHQ.Kill();
        }
    }

    void FriendlyHQDamageCallback(float val)
    {
        m_friendlyHQDamage = val;
        SingletonMono<CameraManager>.Instance.SetColorVignettingAmount(val);
    }

    /// <summary>
    /// Records or refreshes the attacker's hit time on normal damage, then kills the enemy HQ if
    /// its health has reached zero.
    /// </summary>
    public void EnemyHQDamage(CombatUnit attacker, bool killDamage = false)
    {
        if (!killDamage)
        {
            // keep track of who should emp this
            
            HQAttacker hqAttacker = m_enemyHQAttackers.Find(x=>x.attacker == attacker);
            
            if (hqAttacker == null)
            {
                hqAttacker = new HQAttacker();
                hqAttacker.attacker = attacker;
                m_enemyHQAttackers.Add(hqAttacker);
            }

            hqAttacker.attackTime = Time.time;
        }

        if (m_enemyHQ != null && m_enemyHQ.Health <= 0f && m_enemyHQ.UnState == CombatUnit.UnitState.Alive)
        {
            m_enemyHQ.Kill();
        }
    }

    public class HQAttacker
    {
        public CombatUnit   attacker;
        public float        attackTime;
    }

    /// <summary>
    /// Counts alive units of one side but skips drones, explosive drones and defence-class units,
    /// so only units that decide the fight count.
    /// </summary>
    public int NumUnitsAlive(bool enemy)
    {
        List<CombatUnit> teamUnits = (enemy ? SingletonMono<CombatUnitManager>.Instance.EnemyUnits : SingletonMono<CombatUnitManager>.Instance.FriendlyUnits);
        
        int count = 0;

        foreach ( var unit in teamUnits )
        {
            // Disregard drones and defenses
            
            if ( unit.UnState == CombatUnit.UnitState.Alive && unit.Type != UnitType.Drone && unit.Type != UnitType.ExplosiveDrone && unit.ConfigVehicle.Class != VehicleClass.Defence )
            {
                ++count;
            }
        }

        return count;
    }
    
    /// <summary>
    /// Returns the state vehicle IDs of friendly units whose config type is Vehicle and that are in
    /// the Killed state; bunkers and camps are excluded.
    /// </summary>
    public List<string> GetDestroyedVehicleUids()
    {
        List<string> ret = new List<string>();
        for ( int i = 0; i < m_listFriendlyUnits.Count; ++i )
        {
            if ( m_listFriendlyUnits[i].ConfigVehicle.UnitType == UnitType.Vehicle && m_listFriendlyUnits[i].UnState == CombatUnit.UnitState.Killed )
            {
                ret.Add(m_listFriendlyUnits[i].StateVehicle.ID);
            }
        }
        return ret;
    }

    /// <summary>
    /// Gives the HQ health removed for each kill on the given side: the HQ's configured health
    /// times TargetHQHealth, split evenly over that side's vehicles, bunkers and camps, excluding
    /// HQs, ability-spawned units and defences. Returns 0 when that side's HQ is missing, the
    /// killed unit does not qualify, or nothing qualifies.
    /// </summary>
    public float GetHQHealthReducedPerEnemyKilled(CombatUnit killedUnit, bool enemy)
    {
        if ( enemy && m_enemyHQ == null )
        {
            return 0f;
        }

        if ( !enemy && m_friendlyHQ == null )
        {
            return 0f;
        }

        if (killedUnit.ConfigVehicle.IsHQ() || killedUnit.AbilitySpawnedUnit || killedUnit.ConfigVehicle.Class == VehicleClass.Defence )
        {
            return 0f;
        }

        if (killedUnit.Type != UnitType.Vehicle && killedUnit.Type != UnitType.Bunker && killedUnit.Type != UnitType.Camp)
        {
            return 0f;
        }

        // Counts every registered qualifying unit, alive or dead, so the share stays the same as
        // units die. With HQ health 1000, TargetHQHealth 0.5 and 10 units, each kill removes 50,
        // and all ten remove 500.
        int numValidUnitsOnSameSide = 0;
        for (int i = 0; i < m_listAllUnits.Count; ++i)
        {
            if ( m_listAllUnits[i].Enemy != enemy || m_listAllUnits[i].ConfigVehicle.IsHQ() || m_listAllUnits[i].AbilitySpawnedUnit || m_listAllUnits[i].ConfigVehicle.Class == VehicleClass.Defence )
            {
                continue;
            }

            if (m_listAllUnits[i].Type == UnitType.Vehicle || m_listAllUnits[i].Type == UnitType.Bunker || m_listAllUnits[i].Type == UnitType.Camp)
            {
                numValidUnitsOnSameSide++;
            }
        }

        if ( numValidUnitsOnSameSide == 0 )
        {
            return 0f;
        }
            
        CombatUnit hq = (enemy ? m_enemyHQ : m_friendlyHQ);
        
        return hq.ConfigVehicle.Health * ConfigConsts.Inst.TargetHQHealth / numValidUnitsOnSameSide;
    }
    #endregion

    #region Mat caching
    
    /// <summary>
    /// Material caches are filled from outside through the setters; Awake clears them all to null.
    /// </summary>
    private Material[] m_friendlyTargetHelperMat;
    public Material[] FriendlyTargetHelperMat { get { return m_friendlyTargetHelperMat; } set { m_friendlyTargetHelperMat = value; } }
    private Material[] m_enemyTargetHelperMat;
    public Material[] EnemyTargetHelperMat { get { return m_enemyTargetHelperMat; } set { m_enemyTargetHelperMat = value; } }
    private Material m_friendlySelectHelperMat;
    public Material FriendlySelectHelperMat { get { return m_friendlySelectHelperMat; } set { m_friendlySelectHelperMat = value; } }
    private Material m_friendlyTargetReticleMat;
    public Material FriendlyTargetReticleMat { get { return m_friendlyTargetReticleMat; } set { m_friendlyTargetReticleMat = value; } }
    private Material m_brakelightForwardMat;
    public Material BrakelightForwardMat { get { return m_brakelightForwardMat; } set { m_brakelightForwardMat = value; } }
    private Material m_brakelightReverseMat;
    public Material BrakelightReverseMat { get { return m_brakelightReverseMat; } set { m_brakelightReverseMat = value; } }
    #endregion
}
