/*
 * A combat unit that drives over terrain. Init wires it into the unit manager, the path manager,
 * car physics and local avoidance. Each frame it refreshes its route, recomputes attack range from
 * weapon, height advantage and boosts, and drives exhaust smoke and LEDs. It carries one
 * configured ability. AbilityClicked either applies the ability at once and calls EnableAbility,
 * or enters target mode; in target mode MapTargetClick validates the chosen point or unit, spawns
 * the effect and then calls EnableAbility, and a scheduled DeactivateAbility later reverts timed
 * effects. Explosive drones launched by that ability are instances of this class that hunt a
 * target in FixedUpdate and detonate on arrival.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CombatVehicle : CombatUnit, PathAvoidanceIfc
{
    /// <summary>
    /// When ticked in the inspector of a development build, OnDrawGizmos draws the cost-so-far of
    /// each path search node as a vertical line.
    /// </summary>
    [SerializeField]
    private bool m_debugCost;
    /// <summary>
    /// When ticked in a development build, OnDrawGizmos draws each path search node's estimated
    /// total cost as a line scaled by 0.1.
    /// </summary>
    [SerializeField]
    private bool m_debugEstimatedCost;
    /// <summary>
    /// Created in Init and refreshed every Update alongside the route.
    /// </summary>
    private CombatAttackPath m_debugAIPath;
    private CombatRoute m_route;
    private ConfigAbility m_configAbility;
    /// <summary>
    /// Init sets this to 1 for enemy units that have an ability slot filled.
    /// </summary>
    private int m_numAIAbilitiesAvail;
    /// <summary>
    /// Latches after the first hard terrain impact, so the secondary explosion effect and sound in
    /// TerrainCollision play at most once per vehicle.
    /// </summary>
    private bool m_lastExplosion;
    /// <summary>
    /// Filled in Start only on devices with a performance level of 6 or more. On lower levels the
    /// smoke objects are destroyed and the list stays empty.
    /// </summary>
    private List<ParticleSystem> m_exhaustSmokes;
    private CarAIControl m_carAI;
    private PathClient m_pathClient;
    private PathAvoidanceAgent m_avoidanceAgent;
    private CarPhysics m_carPhysics;
    private GameObject m_combatAbilityText;
    private bool m_combatAbilityTextShown;
    /// <summary>
    /// Current targeting range for the ability. UpdateAbilityRadius computes it from
    /// m_abilityRadiusDefault plus the height bonus, with a floor of 1.
    /// </summary>
    private float m_abilityRadius;
    /// <summary>
    /// Set from the ability's TriggerDistance when target mode is entered or an AI ability is
    /// prepared.
    /// </summary>
    private float m_abilityRadiusDefault;
    /// <summary>
    /// Two lazily created HUD messages reused across clicks: index 0 holds the success prefab and
    /// index 1 the out-of-range prefab.
    /// </summary>
    private GameObject[] m_combatAbilityTargetMessages;
    /// <summary>
    /// Whichever of the two cached messages is currently shown. LateUpdate positions it and makes
    /// it blink.
    /// </summary>
    private GameObject m_combatAbilityTargetMsg;
    private Vector3 m_combatAbilityTargetMsgPos;
    /// <summary>
    /// When set, the message follows this unit. When null, it stays at m_combatAbilityTargetMsgPos.
    /// </summary>
    private CombatUnit m_combatAbilityTargetMsgUnit;
    private bool m_combatAbilityTargetMsgEnabled;
    private float m_combatAbilityTargetMsgTime;
    /// <summary>
    /// Blink cycles per second for the target message: 3 for success and 4 for failure.
    /// </summary>
    private float m_combatAbilityTargetMsgSpeed;
    private ParticleSystem m_radioSilencePS;
    /// <summary>
    /// Set by the Ramming ability and cleared in DeactivateAbility.
    /// </summary>
    private bool m_rammingMode;
    /// <summary>
    /// Records whether SetRammingSpeed has already scaled max speed, so the multiply and the divide
    /// each apply only once.
    /// </summary>
    private bool m_rammingSpeed;
    /// <summary>
    /// Records whether rigidbody mass is currently scaled by the ramming EffectArea.
    /// </summary>
    private bool m_rammingMass;
    /// <summary>
    /// The unit an explosive drone is homing on. It is chosen in FixedUpdate and cleared when that
    /// unit is killed.
    /// </summary>
    private CombatUnit m_explosiveDroneTarget;
    /// <summary>
    /// The ability of the vehicle that launched this explosive drone. Its Effect and EffectArea
    /// drive the detonation damage.
    /// </summary>
    private ConfigAbility m_hostAbility;
    private GameObject m_prefabKillExplosion2;
    private List<Transform> m_LEDs;
    private List<Transform> m_LEDGlows;
    private Transform m_droneGlare;
    /// <summary>
    /// Smoothed elevation bonus used in the attack and ability range formulas. It eases toward
    /// m_heightFactorTarget by 3% per UpdateAttackRange call.
    /// </summary>
    private float m_heightFactor;
    private float m_heightFactorTarget;
    /// <summary>
    /// Slot from 0 to 7 handed out round-robin in Init. FixedUpdate refreshes the height target
    /// only when the manager's count matches this slot, which spreads terrain queries over frames.
    /// </summary>
    private int m_attackRangeUpdatePhase;
    /// <summary>
    /// Time of the last frame the vehicle was not stopping. It drives the idle talk message every 5
    /// seconds.
    /// </summary>
    private float m_lastMoveTime;
    private BoxCollider m_trailerCollider;
    private CombatVehiclePanel m_combatVehiclePanel;
    private Rigidbody m_rigidbody;
    /// <summary>
    /// Time at which the current ability effect ends. It holds float.MinValue until the player
    /// first uses an ability.
    /// </summary>
    private float m_abilityInEffect = float.MinValue;
    [SerializeField]
    private float m_radius = 10f;
    /// <summary>
    /// Object pool id for the mine prefab. It stays -1 until DropMine resolves it from the
    /// ability's Thing.
    /// </summary>
    private int m_combatMineID = -1;
    /// <summary>
    /// Object pool id for the barrel prefab. It is resolved lazily in DropExplosiveBarrel in the
    /// same way as the mine id.
    /// </summary>
    private int m_combatExplosiveBarrelID = -1;

    public CombatRoute Route
    {
        get { return m_route; }
    }


    /// <summary>
    /// Total of route waypoints plus buffered path-finder results. WantedPos and
    /// LookaheadRoutePosition treat this as the remaining route length.
    /// </summary>
    public int RouteAndPathCount { get { return m_route.Count + m_pathClient.PathResultCount; } }

    public ConfigAbility ConfigAbility
    {
        get { return m_configAbility; }
        set { m_configAbility = value; }
    }

    public int NumAIAbilitiesAvail
    {
        get { return m_numAIAbilitiesAvail; }
        set { m_numAIAbilitiesAvail = value; }
    }

    public CarAIControl CarAIControl
    {
        get { return m_carAI; }
    }


    public float Radius { get { return m_radius; } }
    public Vector3 Pos { get { return transform.position.x0z(); } }
    public Vector3 Dir { get { return transform.forward.x0z(); } }
    /// <summary>
    /// Reads the avoidance agent's wanted position. The agent exists only for vehicles and
    /// explosive drones, because Init creates it only for those types.
    /// </summary>
    public Vector3 AvoidedPos { get { return m_avoidanceAgent.WantedPos; } }

    public PathClient PathClient
    {
        get { return m_pathClient; }
    }

    public PathAvoidanceAgent AvoidanceAgent
    {
        get { return m_avoidanceAgent; }
    }

    public CarPhysics CarPhysics
    {
        get { return m_carPhysics; }
    }
    public float AbilityRadius
    {
        get { return m_abilityRadius; }
    }
    public bool RammingMode
    {
        get { return m_rammingMode; }
    }

    /// <summary>
    /// Set by LaunchExplosiveDrone on each drone it spawns.
    /// </summary>
    public ConfigAbility HostAbility
    {
        set { m_hostAbility = value; }
    }

    public BoxCollider TrailerCollider
    {
        get { return m_trailerCollider; }
    }
    public CombatVehiclePanel CombatVehiclePanel
    {
        get { return m_combatVehiclePanel; }
        set { m_combatVehiclePanel = value; }
    }



    public Rigidbody Rigidbody
    {
        get { return m_rigidbody; }
    }

    /// <summary>
    /// Asserts that the path manager exists because Init registers a path client with it. The
    /// cached rigidbody is later scaled by the ramming ability.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        DebugUtils.Assert(SingletonMono<PathManager>.Created, "must have PathManager");
        m_rigidbody = GetComponent<Rigidbody>();
        DebugUtils.Assert(Rigidbody != null, "must have rigidbody");
    }

    protected void Start()
    {
        // add smoke
        List<Transform> objs = Utilities.FindNamedChildObjects(transform, UIPaths.ObjectExhaustSmoke, false);
        m_exhaustSmokes = new List<ParticleSystem>();
        for (int i = objs.Count - 1; i >= 0; i--)
        {
            if (SingletonMonoPersistent<GameApplication>.Instance.DevicePerfLevel < 6)
            {
                UnityEngine.Object.Destroy(objs[i].gameObject);
            }
            else
            {
                m_exhaustSmokes.Add(objs[i].gameObject.GetComponent<ParticleSystem>());
            }
        }

        m_carAI = GetComponent<CarAIControl>();
        // Drones may lack CarAIControl; every other unit type must have one.
        DebugUtils.Assert(Type == UnitType.Drone || m_carAI != null, "must have CarAIControl");

        // Secondary explosion played by TerrainCollision on the first hard ground impact.
        m_prefabKillExplosion2 = (GameObject)Utilities.GetAsset(UIPaths.COMBAT_PREFAB_PARTICLES + UIPaths.ParticlesSmallerExplosion);
        DebugUtils.DevAssert(m_prefabKillExplosion2 != null, "must have explosion");

        m_droneGlare = Utilities.FindNamedChildObject(transform, UIPaths.ObjectGlare);

        // Starts the idle timer so a new vehicle does not report idle at once.
        m_lastMoveTime = Time.time;
    }

    /// <summary>
    /// Sets up a unit built from a saved vehicle state and its config. Type, state and config are
    /// stored first because the driver, health and speed lookups below receive this unit.
    /// Registration with the unit manager, path manager and avoidance system all happens here, and
    /// the base Init runs last.
    /// </summary>
    public void Init(StateVehicle stateVehicle, ConfigVehicle configVehicle, UnitType unitType)
    {
        m_unitType = unitType;
        m_stateVehicle = stateVehicle;
        m_configVehicle = configVehicle;

        m_configDriver = CombatDriverStats.GetVehicleDriver(this);

        SingletonMono<CombatUnitManager>.Instance.RegisterVehicle(this);

        Transform trailerTransform = Utilities.FindNamedChildObject(transform, UIPaths.ObjectTrailer);
        // A trailer child gets its own script initialised and its collider cached. At most one
        // extra child named with the "trailer_" prefix is then re-parented under it.
        if (trailerTransform != null)
        {
            m_rollerTrailer = trailerTransform.gameObject;
            if (m_rollerTrailer != null)
            {
                CombatRollerTrailer trailer = m_rollerTrailer.GetComponent<CombatRollerTrailer>();
                DebugUtils.Assert(trailer != null, "trailer CombatRollerTrailer script");
                trailer.Init();
                m_trailerCollider = trailer.TrailerCollider;

                // are there trains?
                List<Transform> trainers = Utilities.FindChildObjectsNameStartsWith(transform, "trailer_", false);
                DebugUtils.Assert(trainers.Count <= 1, "sorry, can't handle trains - just one trailer please");
                if (trainers.Count > 0)
                {
                    // The trailer list
                    trainers[0].transform.SetParent(trailerTransform.transform, true);
                }
            }
        }

        // Health comes from driver stats, so it reflects the config and driver set above.
        Health = CombatDriverStats.GetVehicleHealth(this);
        if (stateVehicle != null)
        {
            // add ability
            foreach (StateVehicleSlots slot in stateVehicle.AllSlots)
            {
                if (slot.Ability == null || slot.Ability.Count == 0 || slot.Ability[0] == string.Empty)
                {
                    continue;
                }

                m_configAbility = ConfigData.Inst.GetAbility(slot.Ability[0]);
                if (Enemy)
                {
                    NumAIAbilitiesAvail = 1;
                }
            }
        }

        // m_carPhysics
        if (m_unitType == UnitType.Vehicle || m_unitType == UnitType.ExplosiveDrone)
        {
            m_carPhysics = gameObject.GetComponent<CarPhysics>();
            m_carPhysics.Init();
        }

        // The ability to leave the ground is inferred from a DronePhysics component. Tree
        // avoidance is enabled when the size factor is at or below the configured threshold.
        bool canLeaveTheGround = GetComponent<DronePhysics>() != null;
        bool canAvoidTrees =
            ConfigVehicle.SizeFactor <= ConfigConsts.Inst.AIAvoidTreesSizeFactor;
        float speed = CombatDriverStats.GetVehicleSpeed(this);
        m_pathClient = SingletonMono<PathManager>.Instance.RegisterClient(
            this, speed, Radius, canLeaveTheGround, canAvoidTrees, false);


        // this will be updated
        m_route = new CombatRoute(this);
        m_debugAIPath = new CombatAttackPath(this);

        // The current height factor is seeded with its target so attack range does not fade in
        // from zero over the first frames.
        SetHeightFactorTarget();
        m_heightFactor = m_heightFactorTarget;

        // add hyst
        m_attackRangeUpdatePhase = SingletonMono<CombatUnitManager>.Instance.AttackRangeUpdatePhase;
        SingletonMono<CombatUnitManager>.Instance.AttackRangeUpdatePhase =
            (SingletonMono<CombatUnitManager>.Instance.AttackRangeUpdatePhase + 1) % 8;

        if (m_unitType == UnitType.ExplosiveDrone)
        {
            m_LEDs = Utilities.FindNamedChildObjects(transform, UIPaths.ObjectLED);
            m_LEDGlows = Utilities.FindNamedChildObjects(transform, UIPaths.ObjectLEDGlow);
        }

        // Computes attack range once now so it is valid before the first Update. It needs
        // m_heightFactor to be set above.
        UpdateAttackRange();

        // Avoidance registration uses the same type test as car physics. Other unit types leave
        // m_avoidanceAgent null.
        if (m_unitType == UnitType.Vehicle || m_unitType == UnitType.ExplosiveDrone)
        {
            m_avoidanceAgent = new PathAvoidanceAgent(this);
            SingletonMono<PathGrid>.Instance.PathAvoidance.RegisterAgent(m_avoidanceAgent);
        }

        Init();
    }

    /// <summary>
    /// Empties the weapon list, then leaves each registry. Each singleton is checked with Created
    /// first because it may already be gone while the scene tears down.
    /// </summary>
    protected void OnDisable()
    {
        while (m_listAllWeapons.Count > 0)
        {
            m_listAllWeapons.Remove(m_listAllWeapons[0]);
        }

        if (SingletonMono<CombatUnitManager>.Created)
        {
            SingletonMono<CombatUnitManager>.Instance.UnregisterVehicle(this);
        }

        if (m_pathClient != null && SingletonMono<PathManager>.Created)
        {
            SingletonMono<PathManager>.Instance.UnregisterClient(m_pathClient);
        }

        // Only the Vehicle type unregisters its avoidance agent here.
        if (m_unitType == UnitType.Vehicle)
        {
            if (SingletonMono<PathGrid>.Created)
            {
                SingletonMono<PathGrid>.Instance.PathAvoidance.UnregisterAgent(m_avoidanceAgent);
            }
        }
    }


    /// <summary>
    /// Recomputes m_attackRange from the primary weapon's range, or from the default range when
    /// there is no weapon. The base range is raised by the height factor and then scaled by
    /// vehicle, boost, range-increase and global multipliers. Example: weapon range 100, height
    /// factor 0.5 and AttackRangeHeightMultiplier 0.4 give 100 + 20 = 120 before the remaining
    /// multipliers.
    /// </summary>
    void UpdateAttackRange()
    {
        // fade towards the target
        m_heightFactor = m_heightFactor * 0.97f + m_heightFactorTarget * 0.03f;

        if (m_primaryWeapon != null)
        {
            float attackrange = CombatDriverStats.GetWeaponAttackRange(this, m_primaryWeapon.ConfigWeapon);

            m_attackRange =
                (attackrange + (attackrange * m_heightFactor * m_primaryWeapon.ConfigWeapon.AttackRangeHeightMultiplier)) *
                m_configVehicle.AttackRangeMultiplier *
				m_performanceBoost *
                m_rangeIncrease *
                ConfigConsts.Inst.GlobalRangeScale;

        }
		else
		{
			// Without a weapon the height multiplier is fixed at 1, so the height factor adds its
			// full share of DefaultAttackRange.
			m_attackRange =
			(ConfigConsts.Inst.DefaultAttackRange + (ConfigConsts.Inst.DefaultAttackRange * m_heightFactor * 1)) *
			m_configVehicle.AttackRangeMultiplier * 
			m_performanceBoost * 
			m_rangeIncrease * 
			ConfigConsts.Inst.GlobalRangeScale;
		}

        // boosts?
        if (!Enemy)
        {
            m_attackRange *= SingletonMono<CombatUnitManager>.Instance.LookoutFactor;
        }
        else
        {
            m_attackRange *= ConfigData.Inst.Consts.AIRangeFactor;
        }
    }

    /// <summary>
    /// Per-frame vehicle logic runs before the base Update. A unit that falls below y = -50 is
    /// disabled.
    /// </summary>
    protected override void Update()
    {
        // failure condition
        if (transform.position.y < -50f)
        {
            DisableUnit();
        }
        if (UnState == UnitState.Killed)
        {
            return;
        }
        // Until Init has created the route, Update does nothing further.
        if (m_route == null)
        {
            return;
        }

        m_route.Refresh();
        if (m_debugAIPath != null)
        {
            m_debugAIPath.Refresh();
        }

        // Called every frame, so the height factor closes 3% of the gap to its target per frame.
        UpdateAttackRange();

        // smoke
        if (m_exhaustSmokes.Count > 0 && m_carPhysics != null)
        {
            foreach (ParticleSystem exhaustSmoke in m_exhaustSmokes)
            {
                if (Mathf.Abs(m_carPhysics.CurrentSpeed) > 1f && FOWVisible)
                {
                    if (!exhaustSmoke.isPlaying)
                    {
                        exhaustSmoke.Play();
                    }
                }
                else
                {
                    exhaustSmoke.Stop();
                }
            }
        }

        // Explosive drones colour every LED and LED glow each frame with the value from
        // Utilities.LED. LEDs use the _Color property and glows use _TintColor.
        if (m_unitType == UnitType.ExplosiveDrone)
        {
            Color c = Utilities.LED(-1, 99999);
            foreach (Transform light in m_LEDs)
            {
                light.gameObject.GetComponent<Renderer>().material.SetColor("_Color", c);
            }
            foreach (Transform light in m_LEDGlows)
            {
                light.gameObject.GetComponent<Renderer>().material.SetColor("_TintColor", c);
            }
        }

        // The idle timer is refreshed while the car is not stopping. Units without car physics
        // refresh it every frame and so never report idle.
        if (m_carPhysics == null || !m_carPhysics.Stopping)
        {
            m_lastMoveTime = Time.time;
        }
        // After 5 seconds stopped with no weapon target, a vehicle sends the Idle talk message.
        // Adding 5 rather than resetting to now repeats the message every 5 seconds: stopping at
        // t=10 talks after 15, then after 20, and so on.
        if (Time.time - m_lastMoveTime > 5 &&
            WeaponTarget == null &&
            m_unitType == UnitType.Vehicle)
        {
            SingletonMono<CombatUnitManager>.Instance.Talk(this, CombatUnitManager.TalkMessage.Idle);
            m_lastMoveTime += 5f;
        }

        base.Update();
    }



    /// <summary>
    /// Runs after the base LateUpdate. It keeps ability UI in step with the vehicle: the targeting
    /// radius while in target mode, the blinking target message, and the floating ability text.
    /// </summary>
    protected override void LateUpdate()
    {
        base.LateUpdate();
        if (UnState == UnitState.Killed)
        {
            return;
        }

        if (m_targetMode)
        {
            // Refreshed every frame in target mode so the radius follows changes in the height
            // factor.
            UpdateAbilityRadius();
        }

        if (m_combatAbilityTargetMsg != null)
        {
            if (m_combatAbilityTargetMsgEnabled)
            {
                Vector3 pos = (m_combatAbilityTargetMsgUnit == null) ? m_combatAbilityTargetMsgPos : m_combatAbilityTargetMsgUnit.transform.position;
                m_combatAbilityTargetMsg.GetComponent<RectTransform>().anchoredPosition =
                    Utilities.WorldToHUDPosition(SingletonMono<CombatUIController>.Instance.HudIndicators,
                        pos);
                // The message is visible for the first half of each cycle of speed × elapsed
                // unscaled time, and hidden while paused. At speed 3 it blinks three times per
                // second.
                m_combatAbilityTargetMsg.SetActive(
                    ((m_combatAbilityTargetMsgSpeed * (Time.unscaledTime - m_combatAbilityTargetMsgTime) % 1f) < 0.5f &&
                    !Utilities.Paused)
                        ? true : false);
            }
            else
            {
                m_combatAbilityTargetMsg.SetActive(false);
            }
        }

        if (m_combatAbilityTextShown)
        {
            //World to screen position
            Vector3 pos = transform.position;
            pos.y += 7f;
            pos.z -= 10f;

            m_combatAbilityText.GetComponent<RectTransform>().anchoredPosition =
                Utilities.WorldToHUDPosition(SingletonMono<CombatUIController>.Instance.HudIndicators,
                    pos);
        }
    }

    /// <summary>
    /// Derives the elevation bonus from how far the terrain height exceeds the MIP average height
    /// at this spot. The excess is capped at MaxARElevationAdvantage and scaled to
    /// MaxARElevationMultiplier. Example: cap 20 and multiplier 0.5 with an excess of 10 give 10/20
    /// × 0.5 = 0.25.
    /// </summary>
    protected void SetHeightFactorTarget()
    {
        float averageHeight = SingletonMono<CombatTerrainRaycast>.Instance.GetMIPAverageHeight(transform.position);
        float height = SingletonMono<CombatTerrainRaycast>.Instance.GetHeight(transform.position);
        // no advantage
        if (height <= averageHeight)
        {
            m_heightFactorTarget = 0f;
        }
        else
        {
            m_heightFactorTarget = Mathf.Min(ConfigConsts.Inst.MaxARElevationAdvantage, height - averageHeight) /
                                   ConfigConsts.Inst.MaxARElevationAdvantage *
                                   ConfigConsts.Inst.MaxARElevationMultiplier;
        }
    }

    /// <summary>
    /// Ability radius is the default radius plus the same radius × height factor × the ability's
    /// RangeMultiplier, floored at 1. Example: default 50, height factor 0.25 and multiplier 2 give
    /// 75. It needs m_configAbility to be set.
    /// </summary>
    protected void UpdateAbilityRadius()
    {
        m_abilityRadius = Mathf.Max(m_abilityRadiusDefault + (m_abilityRadiusDefault * m_heightFactor * m_configAbility.RangeMultiplier), 1f);
    }




    #region path driving
    /// <summary>
    /// Catmull-Rom spline through pos1 and pos2 with pos0 and pos3 as neighbours. t is clamped to
    /// 0..1, so t=0 returns pos1 and t=1 returns pos2.
    /// </summary>
    Vector3 CatmullRom(Vector3 pos0, Vector3 pos1, Vector3 pos2, Vector3 pos3, float t)
    {
        t = Mathf.Clamp01(t);
        return (.5f * ((2f * pos1) + ((-pos0 + pos2) * t) +
                       ((2f * pos0 - 5f * pos1 + 4f * pos2 - pos3) * t * t) +
                       ((-pos0 + 3f * pos1 - 3f * pos2 + pos3) * t * t * t)));
    }

    /// <summary>
    /// Builds a steering target from the first four route points. The car's route position is
    /// projected onto the unit direction from pos0 to pos1, and half that distance becomes the
    /// blend weight between pos2 and pos3. Example: being 1 unit along gives a weight of 0.5, the
    /// midpoint of pos2 and pos3. Returns true while route or path points remain. It needs car
    /// physics.
    /// </summary>
    public bool WantedPos(out Vector3 pos, out Vector3 dir, out bool reverse)
    {
        Vector3 pos0 = GetRoutePosition(0);
        Vector3 pos1 = GetRoutePosition(1);
        Vector3 pos2 = GetRoutePosition(2);
        Vector3 pos3 = GetRoutePosition(3);

        Ray ray = new Ray(pos0, (pos1 - pos0));
        float mid = Vector3.Dot(ray.direction, m_carPhysics.GetRoutePos() - ray.origin) * 0.5f;
        pos = pos2 * (1f - mid) + pos3 * (mid);
        dir = (pos - pos0).normalized;

        reverse = m_carPhysics.Reverse;



        return RouteAndPathCount > 0;
    }

    /// <summary>
    /// Route waypoints take precedence, with offset clamped to the last one: with 3 waypoints,
    /// offset 5 returns waypoint 2. The path-finder buffer is read only when the route is empty.
    /// Once the path is reached, the unit's own 2D position is returned.
    /// </summary>
    public Vector3 GetRoutePosition(int offset)
    {
        if (m_route.Count > 0)
        {
            offset = Mathf.Min(offset, m_route.Count - 1);
            return m_route.PathPos(offset);
        }
        if (!m_pathClient.PathReached)
        {
            return m_pathClient.PathResultBufferAt(offset - m_route.Count);
        }
        return Position2D;
    }

    /// <summary>
    /// Fails when lookAhead exceeds the remaining point count, which is reduced by one when
    /// ignoreLast is set. Example: 4 points with ignoreLast accept lookAhead 3 and reject 4. On
    /// failure position is zero.
    /// </summary>
    public bool LookaheadRoutePosition(int lookAhead, out Vector3 position, bool ignoreLast = false)
    {
        position = Vector3.zero;
        if (lookAhead > RouteAndPathCount - (ignoreLast ? 1 : 0))
        {
            return false;
        }
        position = GetRoutePosition(0 + lookAhead);
        return true;
    }
    #endregion

    /// <summary>
    /// Skipped while killed or before the map is built. Explosive drones pick, chase and detonate
    /// on a target here. Every unit refreshes its height target on its assigned phase.
    /// </summary>
    protected override void FixedUpdate()
    {
        // failure condition
        if (UnState == UnitState.Killed ||
            !SingletonMono<CombatBuilder>.Instance.MapBuilt)
        {
            return;
        }
        base.FixedUpdate();

        if (m_unitType == UnitType.ExplosiveDrone)
        {
            // Expired?
            if (SingletonMono<CombatMain>.Instance.State == CombatMain.CombatState.Finished)
            {
                // When combat has finished, the drone drops its path unless the last search
                // failed.
                if (m_pathClient.Result != PathAgent.PathResult.Failed)
                {
                    m_pathClient.ClearPath();
                }
            }
            else
            {
                // is the target dead?
                if (m_explosiveDroneTarget != null && m_explosiveDroneTarget.UnState == UnitState.Killed)
                {
                    m_explosiveDroneTarget = null;
                }

                // A new target is chosen when there is none or the current one is not alive. The
                // living opposing unit with strictly the highest health wins, so on ties the first
                // found is kept. Example: healths 40, 80, 80 pick the first 80. The HQ is skipped
                // and becomes the target only when nothing else qualifies.
                if (m_explosiveDroneTarget == null || m_explosiveDroneTarget.UnState != UnitState.Alive)
                {
                    // find target
                    List<CombatUnit> possibles = m_enemy ? SingletonMono<CombatUnitManager>.Instance.FriendlyUnits : SingletonMono<CombatUnitManager>.Instance.EnemyUnits;
                    CombatUnit hq = m_enemy ? SingletonMono<CombatUnitManager>.Instance.EnemyHQ : SingletonMono<CombatUnitManager>.Instance.FriendlyHQ;

                    m_explosiveDroneTarget = null;
                    float maxHealth = float.MinValue;
                    foreach (CombatUnit unit in possibles)
                    {
                        if (unit.UnState != UnitState.Alive ||
                            unit.Health <= maxHealth ||
                            unit == hq)
                        {
                            continue;
                        }
                        maxHealth = unit.Health;
                        m_explosiveDroneTarget = unit;
                    }

                    if (m_explosiveDroneTarget == null)
                    {
                        m_explosiveDroneTarget = hq;
                    }
                }
                else
                {
                    // is the target close?
                    if (m_explosiveDroneTarget != null &&
                        transform.position.XZDistance(m_explosiveDroneTarget.transform.position) < 7f)
                    {
                        if (m_hostAbility != null)
                        {
                            CombatUnit.AreaDamage(null,
                                transform.position,
                                m_hostAbility.Effect,
                                m_hostAbility.EffectArea,
                                this,
                                false, Enemy, false);
                        }
                        Kill();
                        SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability,
                            AudioID.MineExplosion);

                        return;
                    }
                    // A path search toward the target is started again whenever the current result
                    // is not a success. The search avoids other agents except near the goal.
                    if (m_pathClient.Result != PathAgent.PathResult.Success)
                    {
                        m_pathClient.SetupSearch(m_explosiveDroneTarget.transform.position,
                            PathAgent.AgentAvoidanceType.AllButNearGoal, false);
                    }
                }
            }
        }

        if (SingletonMono<CombatUnitManager>.Instance.AttackRangeUpdateCount == m_attackRangeUpdatePhase)
        {
            SetHeightFactorTarget();
        }
    }

    /// <summary>
    /// Deselecting cancels ability target mode. A killed unit is always shown as unselected.
    /// </summary>
    public override void ShowAsSelected(bool show)
    {
        if (!show && m_targetMode)
        {
            SetAbilityTargetMode(false);
        }
        if (UnState == UnitState.Killed)
        {
            show = false;
        }
        base.ShowAsSelected(show);
    }

    public override bool DoDamage(bool test, ConfigWeapon configWeapon, float aimedShot, float hitForce, bool areaDamage, CombatUnit attacker, bool rear, out float damage, bool sureHit = false)
    {
        return base.DoDamage(test, configWeapon, aimedShot, hitForce, areaDamage, attacker, rear, out damage, sureHit);
    }


    /// <summary>
    /// Example of the formula below: aimedShot 0, accuracy stat 50 with boost 1 gives 0.5. Size 40
    /// gives a size factor of 0.6, and half of max speed gives a speed factor of 1.5, so 1 − 0.6 ×
    /// 1.5 / 2 = 0.55. The total of 1.05 caps at 1 and the shot always hits.
    /// </summary>
    public override bool WillItHit(ConfigWeapon configWeapon, float aimedShot, bool areaDamage, CombatUnit attacker)
    {
        //Vehicle speed factor = 1 + (|vehicle speed|/ vehicle top speed)
        //Vehicle size factor = (100 - vehicle size) / 100
        //Attack accuracy = attacking specialist’s accuracy stat (aka engagement)
        //Final hit likelihood = min(aimed shot + [attack accuracy] + (1-[vehicle size factor] * [vehicle speed factor] / 2), 1)

        float boost = 1f;
        if (attacker != null)
        {
            boost = attacker.PerformanceBoost;
        }

        float speedFactor;
        if (CarPhysics != null)
        {
            speedFactor = 1 + (Mathf.Abs(CarPhysics.CurrentSpeed) / CarPhysics.MaxSpeed);
        }
        else
        {
            // Units without car physics use the speed factor 2, the value a car reaches at full
            // speed.
            speedFactor = 2;  // drone, worst case scenario
        }

        float sizeFactor = (100 - ConfigVehicle.SizeFactor) / 100f;

        // Area damage and weaponless attacks count as full accuracy. The attacker's accuracy stat
        // is treated as a percentage and scaled by its performance boost.
        float attackAccuracy = configWeapon==null || areaDamage ? 1 : CombatDriverStats.GetWeaponAccuracy(attacker, configWeapon) * boost/100;

        float finalHitLikelihood = Mathf.Min(aimedShot + attackAccuracy + (1f - (sizeFactor * speedFactor / 2)), 1);

        // A likelihood of 1 or more always hits without rolling. Otherwise a uniform roll in 0..1
        // decides.
        return finalHitLikelihood >= 1f || UnityEngine.Random.Range(0, 1f) <= finalHitLikelihood;
    }



    /// <summary>
    /// Tears the vehicle down between the base KillPart1 and KillPart2. It leaves the path and
    /// avoidance systems, detaches a jointed trailer, turns off lights and effects, deselects,
    /// kills AI and physics, destroys the route and UI objects, and finally tells CombatInput.
    /// </summary>
    public override void Kill()
    {
        base.KillPart1();

        // Only the Vehicle type unregisters its path client here. The avoidance agent is
        // unregistered for every type.
        if (m_unitType == UnitType.Vehicle)
        {
            SingletonMono<PathManager>.Instance.UnregisterClient(m_pathClient);
        }
        SingletonMono<PathGrid>.Instance.PathAvoidance.UnregisterAgent(m_avoidanceAgent);

        if (m_droneGlare != null)
        {
            m_droneGlare.gameObject.SetActive(false);
        }

        CharacterJoint joint = GetComponent<CharacterJoint>();
        if (joint != null)
        {
            // A low break force lets the joint snap. The trailer is unparented and its wheel
            // colliders removed, so it comes to rest on its own.
            joint.breakForce = 20f;
            if (m_rollerTrailer != null)
            {
                m_rollerTrailer.transform.parent = null;
                List<Transform> colliders = Utilities.FindNamedChildObjects(m_rollerTrailer.transform, UIPaths.ObjectColliderTrailer);
                foreach (Transform colliderTransform in colliders)
                {
                    WheelCollider wCol = colliderTransform.GetComponent<WheelCollider>();
                    if (wCol != null)
                    {
                        UnityEngine.Object.Destroy(wCol);
                    }
                }
            }
        }
        foreach (var exhaustSmoke in m_exhaustSmokes)
        {
            exhaustSmoke.Stop();
        }

        if (m_unitType == UnitType.ExplosiveDrone)
        {
            foreach (Transform light in m_LEDs)
            {
                light.gameObject.GetComponent<Renderer>().material.SetColor("_Color", Color.black);
            }
            foreach (Transform light in m_LEDGlows)
            {
                light.gameObject.SetActive(false);
            }
        }

        // Headlight and brakelight objects are deleted and their cached lists cleared, so nothing
        // later drives the destroyed lights.
        SetFlashMultiplier(0.2f);
        Utilities.DeleteNamedChildObjects(transform, UIPaths.ObjecHeadlight);
        Utilities.DeleteNamedChildObjects(transform, UIPaths.ObjectBrakelight);
        m_headlights.Clear();
        m_brakelights.Clear();
        Utilities.DeleteNamedChildObjects(transform, UIPaths.ObjectStrobelights);

        ShowAsSelected(false);

        UICombatEvents.NotifyVehicleSelected(this, false);


        if (m_carAI != null)
        {
            m_carAI.Kill();
        }
        if (m_carPhysics != null)
        {
            m_carPhysics.Kill();
        }
        Route.DestroyRoute();

        if (m_combatAbilityText != null)
        {
            UnityEngine.Object.Destroy(m_combatAbilityText);
        }
        if (m_combatAbilityTargetMsg != null)
        {
            m_combatAbilityTargetMsgEnabled = false;
            UnityEngine.Object.Destroy(m_combatAbilityTargetMsg);
        }
        if (m_radioSilencePS != null)
        {
            // The radio-silence particles are converted to a dynamic object before stopping, as
            // they were parented to this unit's collider.
            Utilities.ConvertToDynamicObject(m_radioSilencePS.gameObject);
            m_radioSilencePS.Stop();
        }

        base.KillPart2();
        SingletonMono<CombatInput>.Instance.VehicleKilled(this);

    }

    /// <summary>
    /// After the base handling, the first terrain impact with a relative speed above 5 and at least
    /// one contact spawns the secondary explosion, aligned to the contact normal. The effect's
    /// light is stripped except on night maps.
    /// </summary>
    protected override void TerrainCollision(Collision collision)
    {
        base.TerrainCollision(collision);

        if (!m_lastExplosion)
        {
            if (collision.relativeVelocity.magnitude > 5f &&
                collision.contacts.Length > 0)
            {
                m_lastExplosion = true;
                ContactPoint cp = collision.contacts[0];
                if (m_prefabKillExplosion2 != null)
                {
                    GameObject go = Utilities.InstantiateDynamicObject(m_prefabKillExplosion2, cp.point,
                        Quaternion.FromToRotation(Vector3.up, cp.normal));
                    if (!SingletonMono<CombatMain>.Instance.MainParameters.nightMap)
                    {
                        Utilities.RemoveLight(go.transform);
                    }
                }

                SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.VehicleKill, AudioID.VehicleKill2nd);
            }
        }
    }


    /// <summary>
    /// Instantiates the weapon prefab under this unit, initialises it with the turret and muzzle
    /// transforms, and registers it. The most recently added weapon becomes the primary one that
    /// UpdateAttackRange reads.
    /// </summary>
    public void AddWeapon(ConfigWeapon configWeapon, Transform turret, Transform turretActual, Transform muzzle)
    {
        GameObject weaponGameObject = Utilities.InstantiateAsset(UIPaths.COMBAT_PREFAB_WEAPONS + UIPaths.PrefabCombatWeapon,
            Vector3.zero, Quaternion.identity);
        CombatWeapon weapon = weaponGameObject.GetComponent<CombatWeapon>();
        weapon.gameObject.transform.position = transform.position;
        weapon.gameObject.transform.parent = transform;
        weapon.Init(configWeapon, turret, turretActual, muzzle);
        m_listAllWeapons.Add(weapon);

        SingletonMono<CombatUnitManager>.Instance.RegisterWeapon(weapon);
        m_primaryWeapon = weapon;
    }


    /// <summary>
    /// Drops RateOfFire mines in a line behind the vehicle. The pool id is resolved once from the
    /// ability's Thing; if Thing is empty the id stays -1 and nothing is dropped.
    /// </summary>
    protected void DropMine()
    {
        if (m_combatMineID == -1 &&
            !string.IsNullOrEmpty(m_configAbility.Thing))
        {
            m_combatMineID = SingletonMono<ObjectPoolManager>.Instance.GetPoolID(null,
                UIPaths.COMBAT_PREFAB_WEAPONS + m_configAbility.Thing);
        }

        DebugUtils.DevAssert(m_combatMineID != -1, "mine id");
        if (m_combatMineID == -1)
        {
            return;
        }

        // Mine i is placed i × 5.3 + Radius × 1.4 units behind the vehicle. With Radius 10 and
        // RateOfFire 3 that is 19.3, 24.6 and 29.9 units back, each at terrain height.
        for (int i = 1; i < m_configAbility.RateOfFire + 1; i++)
        {
            Vector3 spawnPos = transform.position;
            spawnPos += -transform.forward * i * 5.3f +
                        -transform.forward * Radius * 1.4f;
            spawnPos.y = SingletonMono<CombatTerrainRaycast>.Instance.GetHeight(spawnPos);

            // Rolling mines start 4 units above the ground with up to 2 units of random horizontal
            // scatter.
            if (m_configAbility.Type == AbilityType.RollingMine)
            {
                spawnPos.y += 4f;
                spawnPos += UnityEngine.Random.insideUnitSphere.x0z()*2;
            }

            GameObject go = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(m_combatMineID);
            go.transform.position = spawnPos;
            go.GetComponent<CombatMine>().Init(
                        m_combatMineID,
                        m_configAbility,
                        m_configAbility.EffectTime,
                        m_configAbility.RangeMultiplier,
                        Enemy); //Hack to fix borked ai mines
            go.GetComponent<CombatMine>().Enemy = Enemy; // must be after init
        }
        SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.MineDrop);
    }


    /// <summary>
    /// Works like DropMine but offsets by Radius × 2, so with Radius 10 the barrels land 25.3, 30.6
    /// and so on units behind, with no height lift or scatter.
    /// </summary>
    protected void DropExplosiveBarrel()
    {
        if (m_combatExplosiveBarrelID == -1 &&
            !string.IsNullOrEmpty(m_configAbility.Thing))
        {
            m_combatExplosiveBarrelID = SingletonMono<ObjectPoolManager>.Instance.GetPoolID(null,
                UIPaths.COMBAT_PREFAB_WEAPONS + m_configAbility.Thing);
        }

        DebugUtils.DevAssert(m_combatExplosiveBarrelID != -1, "barrel id");
        if (m_combatExplosiveBarrelID == -1)
        {
            return;
        }

        for (int i = 1; i < 1 + m_configAbility.RateOfFire; i++)
        {
            Vector3 spawnPos = transform.position;
            spawnPos += -transform.forward * i * 5.3f +
                        -transform.forward * Radius * 2f;
            spawnPos.y = SingletonMono<CombatTerrainRaycast>.Instance.GetHeight(spawnPos);
            GameObject go = SingletonMono<ObjectPoolManager>.Instance.GetPoolObject(m_combatExplosiveBarrelID);
            go.transform.position = spawnPos;
            go.GetComponent<CombatExplosiveBarrel>().Init(
                m_combatExplosiveBarrelID, m_configAbility, m_enemy);
        }
        SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.MineDrop);
    }


    /// <summary>
    /// Runs the configured ability. A result of true means it took effect now: radio silence is
    /// cancelled (unless this is the radio-silence ability) and EnableAbility charges energy and
    /// schedules deactivation. Targeted abilities return false and enter target mode, and
    /// MapTargetClick later calls EnableAbility.
    /// </summary>
    public void AbilityClicked()
    {
        bool result = true;

        switch (m_configAbility.Type)
        {
            case AbilityType.Mine:
            case AbilityType.RollingMine:
                DropMine();
                break;

            case AbilityType.Drone:
                LaunchDrone(m_configAbility.Thing, this.transform.position + new Vector3(0f, 15f, 0f), false);
                break;

            case AbilityType.Turbo:
                if (m_carPhysics != null)
                {
                    // The multiplied max speed is restored in DeactivateAbility from
                    // OriginalMaxSpeed, not by dividing.
                    m_carPhysics.MaxSpeed = m_carPhysics.MaxSpeed * m_configAbility.Effect;
                    SetUnitOutline(true, Color.red);
                    SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.Turbo);
                }
                break;

            case AbilityType.SupplyDrop:
                {
                    // Heals every own-side unit within attack range, including this one. Unit
                    // state is not checked.
                    List<CombatUnit> myUnits = m_enemy ? SingletonMono<CombatUnitManager>.Instance.EnemyUnits : SingletonMono<CombatUnitManager>.Instance.FriendlyUnits;
                    foreach (CombatUnit display in myUnits)
                    {
                        float dist = this.transform.position.XZDistance(display.transform.position);
                        if (dist < m_attackRange)
                        {
                            display.Heal(m_configAbility.Effect);
                        }
                    }
                    SingletonMono<CombatUnitManager>.Instance.AddBlastWave(transform, transform.position, CombatUnitManager.BlastWaveType.SupplyDrop, m_attackRange);
                    SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.Heal);
                }
                break;

            case AbilityType.AimedShot:
                {
                    List<CombatUnit> myUnits = m_enemy ? SingletonMono<CombatUnitManager>.Instance.EnemyUnits : SingletonMono<CombatUnitManager>.Instance.FriendlyUnits;
                    foreach (CombatUnit display in myUnits)
                    {
                        float dist = this.transform.position.XZDistance(display.transform.position);
                        if (dist < m_attackRange)
                        {
                            display.ApplyAimedShot(m_configAbility.Effect, m_configAbility.EffectTime);
                        }
                    }
                    SingletonMono<CombatUnitManager>.Instance.AddBlastWave(transform, transform.position, CombatUnitManager.BlastWaveType.AimedShot, m_attackRange);
                    SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.AimedShot);
                }
                break;

            case AbilityType.RadioSilence:
                // The route is dropped and the unit turns invisible. The particles follow the main
                // collider until DeactivateAbility or another ability makes the unit visible.
                Route.DestroyRoute();
                this.SpawnState = UnitSpawnState.Invisible;
                var go = Utilities.InstantiateAsset(UIPaths.COMBAT_PREFAB_PARTICLES + UIPaths.ParticlesRadioSilence, this.UnitCenter, Quaternion.identity);
                go.transform.parent = this.MainCollider.transform;
                m_radioSilencePS = go.GetComponent<ParticleSystem>();
                SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.RadioSilence);
                break;

            case AbilityType.EMPMine:
                {
                    // EMP affects only living opposing vehicles and bunkers within attack range,
                    // for EffectTime.
                    List<CombatUnit> reverseUnits = m_enemy ? SingletonMono<CombatUnitManager>.Instance.FriendlyUnits : SingletonMono<CombatUnitManager>.Instance.EnemyUnits;
                    foreach (CombatUnit display in reverseUnits)
                    {
                        if (display.UnState != UnitState.Alive)
                        {
                            continue;
                        }

                        float dist = this.transform.position.XZDistance(display.transform.position);
                        if (dist < m_attackRange)
                        {
                            if (display.Type == UnitType.Vehicle || display.Type == UnitType.Bunker)
                            {
                                display.SetEMP(m_configAbility.EffectTime);
                            }
                        }
                    }
                    SingletonMono<CombatUnitManager>.Instance.AddBlastWave(transform, transform.position, CombatUnitManager.BlastWaveType.EMP, m_attackRange);
                    SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.EMP);
                }
                break;

            case AbilityType.GasBurst:
                {
                    List<CombatUnit> reverseUnits = m_enemy ? SingletonMono<CombatUnitManager>.Instance.FriendlyUnits : SingletonMono<CombatUnitManager>.Instance.EnemyUnits;
                    foreach (CombatUnit display in reverseUnits)
                    {
                        if (display.UnState != UnitState.Alive)
                        {
                            continue;
                        }

                        float dist = this.transform.position.XZDistance(display.transform.position);
                        if (dist < m_attackRange)
                        {
                            if (display.Type == UnitType.Vehicle || display.Type == UnitType.Bunker)
                            {
                                display.SetGasBurst(m_configAbility);
                            }
                        }
                    }
                    SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.GCLaunch);
                }
                break;

            case AbilityType.ArtilleryStrike:
                SetAbilityTargetMode(true);
                result = false;
                break;

            case AbilityType.HunkerDown:
                // The shield value is the ability's Effect. DeactivateAbility resets it to 1.0.
                m_shield = m_configAbility.Effect;
                SetUnitOutline(true, new Color32(120, 232, 255, 255));
                SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.HunkerDown);
                break;

            case AbilityType.Ramming:
                // Only the flags are set here. The speed and mass boosts are applied later through
                // SetRammingSpeed.
                m_rammingMode = true;
                m_rammingSpeed = false;
                m_rammingMass = false;
                SetUnitOutline(true, Color.red);
                SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.Ramming);
                break;

            case AbilityType.SelfRepair:
                this.Heal(m_configAbility.Effect);
                SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.Heal);
                break;

            case AbilityType.PerformanceBoost:
                {
                    List<CombatUnit> myUnits = m_enemy ? SingletonMono<CombatUnitManager>.Instance.EnemyUnits : SingletonMono<CombatUnitManager>.Instance.FriendlyUnits;
                    foreach (CombatUnit display in myUnits)
                    {
                        float dist = this.transform.position.XZDistance(display.transform.position);
                        if (dist < m_attackRange)
                        {
                            display.ApplyPerformanceBoost(m_configAbility.Effect, m_configAbility.EffectTime);
                        }
                    }
                    SingletonMono<CombatUnitManager>.Instance.AddBlastWave(transform, transform.position, CombatUnitManager.BlastWaveType.PerformanceBoost, m_attackRange);
                    SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.PerformanceBoost);
                }
                break;

            case AbilityType.RPG:
                SetAbilityTargetMode(true);
                result = false;
                break;

            case AbilityType.ExplosiveBarrel:
                DropExplosiveBarrel();
                break;

            case AbilityType.GasCanister:
                SetAbilityTargetMode(true);
                result = false;
                break;

            case AbilityType.ScatterMines:
                SetAbilityTargetMode(true);
                result = false;
                break;

            case AbilityType.Molotov:
                SetAbilityTargetMode(true);
                result = false;
                break;

            case AbilityType.AirStrike:
                SetAbilityTargetMode(true);
                result = false;
                break;

            case AbilityType.AirStrikeMolotov:
                SetAbilityTargetMode(true);
                result = false;
                break;

            case AbilityType.Turret:
                SetAbilityTargetMode(true);
                result = false;
                break;

            case AbilityType.ExplosiveDrone:
                // The result is true only if at least one drone was actually created.
                result = LaunchExplosiveDrone();
                break;

            case AbilityType.IncreaseRange:
                ApplyRangeIncrease(m_configAbility.Effect, m_configAbility.EffectTime);
                SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.IncreaseX);
                result = true;
                break;

            case AbilityType.IncreasePenetration:
                ApplyPenetrationIncrease(m_configAbility.Effect, m_configAbility.EffectTime);
                SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.IncreaseX);
                result = true;
                break;

            case AbilityType.IncreaseDamage:
                ApplyDamageIncrease(m_configAbility.Effect, m_configAbility.EffectTime);
                SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.IncreaseX);
                result = true;
                break;

            case AbilityType.IncreaseAOE:
                ApplyAOEIncrease(m_configAbility.Effect, m_configAbility.EffectTime);
                SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.IncreaseX);
                result = true;
                break;

            case AbilityType.IncreaseROF:
                ApplyROFIncrease(m_configAbility.Effect, m_configAbility.EffectTime);
                SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.IncreaseX);
                result = true;
                break;

            default:
                DebugUtils.DevAssert(false, "unknown ability");
                break;
        }

        if (result)
        {
            // cancel radiosilence
            if (m_configAbility.Type != AbilityType.RadioSilence && this.SpawnState != UnitSpawnState.Visible)
            {
                this.SpawnState = UnitSpawnState.Visible;
                if (m_radioSilencePS != null)
                {
                    m_radioSilencePS.Stop();
                }
            }

            EnableAbility();
        }
    }

    /// <summary>
    /// Tries up to 20 candidate spots from GetNextSpawnPosition and stops after RateOfFire
    /// (rounded) valid spots. A valid spot counts even if vehicle creation fails. Spots only need
    /// clearance and terrain, because the ability radius is ignored.
    /// </summary>
    public bool LaunchExplosiveDrone()
    {
        if (string.IsNullOrEmpty(m_configAbility.Thing))
        {
            DebugUtils.DevAssert(false, "expdrone thing");
            return false;
        }

        int n = Mathf.RoundToInt(m_configAbility.RateOfFire);
        bool launched = false;
        for (int i = 0; i < 20; i++)
        {
            Vector3 pos = GetNextSpawnPosition(i);
            if (ValidateTargetLocation(pos, true))
            {
                StateVehicle stateVehicle = new StateVehicle();
                stateVehicle.CreateEmptyVehicle(m_configAbility.Thing);
                CombatVehicle vehicle = SingletonMono<CombatBuilder>.Instance.CreateVehicle(stateVehicle, pos.x0z(), this.transform.rotation, Enemy, UnitType.ExplosiveDrone, null);
                if (vehicle != null)
                {
                    vehicle.HostAbility = m_configAbility;
                    vehicle.AbilitySpawnedUnit = true;
                    launched = true;
                    SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.ExpDroneDrop);
                }
                if (--n == 0)
                {
                    break;
                }
            }
        }
        return launched;
    }

    /// <summary>
    /// Index 0 is behind the vehicle, 1 to its right, 2 to its left, each clear of its radius.
    /// Later indices are random points within Radius plus 5 to 20 units. The height is always
    /// snapped to terrain.
    /// </summary>
    protected Vector3 GetNextSpawnPosition(int idx)
    {
        Vector3 spawnPos = this.transform.position;
        if (idx == 0)
        {
            spawnPos += -this.transform.forward * 5.3f +
                -this.transform.forward * Radius * 1.4f;
        }
        else if (idx == 1)
        {
            spawnPos += this.transform.right * (3 + Radius);
        }
        else if (idx == 2)
        {
            spawnPos += -this.transform.right * (3 + Radius);
        }
        else
        {
            spawnPos += UnityEngine.Random.insideUnitSphere * (Radius + UnityEngine.Random.Range(5f, 20f));
        }
        spawnPos.y = SingletonMono<CombatTerrainRaycast>.Instance.GetHeight(spawnPos);

        return spawnPos;
    }


    /// <summary>
    /// The player side pays the ability cost and records when the effect ends. Both sides show the
    /// ability text, and DeactivateAbility runs after EffectTime, or after 5 seconds when
    /// EffectTime is zero.
    /// </summary>
    public void EnableAbility()
    {
        if (!m_enemy)
        {
            SingletonMono<CombatMain>.Instance.CombatEnergy -= m_configAbility.Cost;
            UICombatEvents.NotifyEnergyChange();
            m_abilityInEffect = Time.time + m_configAbility.EffectTime;
            UICombatEvents.NotifyAbilityActivated(this, m_abilityInEffect);
        }

        //display text
        ShowAbilityText();

        this.Invoke("DeactivateAbility", m_configAbility.EffectTime == 0 ? 5f : m_configAbility.EffectTime);
    }



    /// <summary>
    /// Entering target mode sets the ability radius, pauses the UI and hides any old target
    /// message. Leaving clears reticles on opposing units. For Molotov, RPG and both air strikes,
    /// reticles mark the opposing units GetValidAbilityTargets accepts.
    /// </summary>
    public void SetAbilityTargetMode(bool enable)
    {
        bool showRadius = false;

        if (!enable)
        {
            List<CombatUnit> myUnits = m_enemy ? SingletonMono<CombatUnitManager>.Instance.FriendlyUnits : SingletonMono<CombatUnitManager>.Instance.EnemyUnits;
            foreach (CombatUnit display in myUnits)
            {
                display.ShowTargetReticle = false;
            }
        }

        SingletonMono<CombatInput>.Instance.SetAbilityTargetMode(this, enable);

        if (enable)
        {
            // m_targetMode is set only further down, so the radius is computed here directly
            // rather than waiting for LateUpdate.
            m_abilityRadiusDefault = m_configAbility.TriggerDistance;
            UpdateAbilityRadius();
            SingletonMono<CombatUIController>.Instance.SetPauseMode(true);
            m_combatAbilityTargetMsgEnabled = false;
        }
        else
        {
            SingletonMono<CombatUIController>.Instance.SetPauseMode(false);
        }
        m_targetMode = enable;
        UICombatEvents.NotifyShowTargetSelectPopup(m_configAbility, enable);

        switch (m_configAbility.Type)
        {
            case AbilityType.Molotov:
                showRadius = true;
                break;
            case AbilityType.RPG:
                showRadius = true;
                break;
            case AbilityType.AirStrike:
                showRadius = true;
                break;
            case AbilityType.AirStrikeMolotov:
                showRadius = true;
                break;
            default:
                break;
        }

        if (showRadius)
        {
            List<CombatUnit> enemyUnits = m_enemy ? SingletonMono<CombatUnitManager>.Instance.FriendlyUnits : SingletonMono<CombatUnitManager>.Instance.EnemyUnits;
            List<CombatUnit> validUnits = GetValidAbilityTargets();
            foreach (CombatUnit display in enemyUnits)
            {
                display.ShowTargetReticle = validUnits.Contains(display);
            }
        }
    }

    /// <summary>
    /// Sets the ability radius for AI use without touching input or UI state.
    /// </summary>
    public void PrepareAIAbility()
    {
        if (m_configAbility != null)
        {
            m_abilityRadiusDefault = m_configAbility.TriggerDistance;
            UpdateAbilityRadius();
        }
    }

    /// <summary>
    /// Lists opposing units that are alive, visible, within the ability radius of the fire
    /// position, and not drones or Defence-class. Air strikes and Molotov skip the line-of-sight
    /// raycast that other abilities need.
    /// </summary>
    public List<CombatUnit> GetValidAbilityTargets()
    {
        List<CombatUnit> units = new List<CombatUnit>();
        List<CombatUnit> enemyUnits = m_enemy ? SingletonMono<CombatUnitManager>.Instance.FriendlyUnits : SingletonMono<CombatUnitManager>.Instance.EnemyUnits;
        Vector3 fireFrom = GetGenericFirePosition();
        foreach (CombatUnit display in enemyUnits)
        {
            float dist = fireFrom.XZDistance(display.UnitCenter);

            if (display.UnState == UnitState.Alive &&
                dist < m_abilityRadius &&
                display.FOWVisible &&
                display.Type != UnitType.Drone &&
                display.Type != UnitType.ExplosiveDrone &&
                display.ConfigVehicle.Class != VehicleClass.Defence)
            {
                if (m_configAbility.Type == AbilityType.AirStrike ||
                    m_configAbility.Type == AbilityType.AirStrikeMolotov ||
                    m_configAbility.Type == AbilityType.Molotov ||
                    RaycastToEnemy(fireFrom, display.UnitCenter, display, false))
                {
                    units.Add(display);
                }
            }
        }
        return units;
    }

    /// <summary>
    /// A terrain cost of float.MinValue marks a point off the heightmap. The range check measures
    /// from the vehicle's position, not from the fire position.
    /// </summary>
    public bool ValidateAreaTarget(Vector3 position)
    {
        //in heightmap still?
        if (SingletonMono<CombatTerrainRaycast>.Instance.GetTerrainCost(position) == float.MinValue)
        {
            return false;
        }
        //close enough to shoot?
        if (position.XZDistance(this.transform.position) > m_abilityRadius)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Picks the living visible opposing unit nearest the clicked point among those within ability
    /// radius of fromPosition. The click fails if that unit is farther than EffectArea from it,
    /// including when none qualifies and dist stays at MaxValue. Example: EffectArea 10 accepts a
    /// click 8 from a unit and rejects one 12 away.
    /// </summary>
    public bool ValidateUnitTarget(Vector3 fromPosition, Vector3 toPosition, bool raycast, out CombatUnit enemyUnit)
    {
        enemyUnit = null;

        //in heightmap still?
        if (SingletonMono<CombatTerrainRaycast>.Instance.GetTerrainCost(toPosition) == float.MinValue)
        {
            return false;
        }

        //find closest target
        List<CombatUnit> enemyUnits = m_enemy ? SingletonMono<CombatUnitManager>.Instance.FriendlyUnits :
            SingletonMono<CombatUnitManager>.Instance.EnemyUnits;
        float dist = float.MaxValue;
        foreach (CombatUnit unit in enemyUnits)
        {
            float curDist = toPosition.XZDistance(unit.transform.position);

            if (unit.UnState == UnitState.Alive &&
                unit.FOWVisible &&
                curDist < dist &&
                fromPosition.XZDistance(unit.transform.position) < m_abilityRadius
                )
            {
                dist = curDist;
                enemyUnit = unit;
            }
        }

        // clicked too far from a target?
        if (dist > m_configAbility.EffectArea)
        {
            return false;
        }

        if (raycast)
        {
            return this.RaycastToEnemy(fromPosition, enemyUnit.UnitCenter, enemyUnit, false);
        }

        return true;
    }

    /// <summary>
    /// Rejects points off the heightmap or within 4 units on the XZ plane of any living unit. The
    /// ability radius check is skipped when ignoreAbilityRadius is set.
    /// </summary>
    public bool ValidateTargetLocation(Vector3 position, bool ignoreAbilityRadius)
    {
        //in heightmap still?
        if (SingletonMono<CombatTerrainRaycast>.Instance.GetTerrainCost(position) == float.MinValue)
        {
            return false;
        }

        // collision with other units & buildings?
        float maxDist = float.MaxValue;
        foreach (CombatUnit display in SingletonMono<CombatUnitManager>.Instance.AllUnits)
        {
            float dist = position.XZDistance(display.transform.position);
            if (display.UnState == UnitState.Alive && dist < maxDist)
            {
                maxDist = dist;
            }
        }
        if (maxDist < 4)
        {
            return false;
        }

        //close enough to build?
        if (!ignoreAbilityRadius && position.XZDistance(this.transform.position) > m_abilityRadius)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The text object is created and localised once, then reactivated on later uses. Any running
    /// tween is cancelled before a single ping-pong scale from 1 to 1.2 over 0.6 seconds.
    /// </summary>
    protected void ShowAbilityText()
    {
        if (m_configAbility.Text != null)
        {
            if (m_combatAbilityText == null)
            {
                m_combatAbilityText = Utilities.InstantiateDynamicAsset(
                    UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatAbilityText, Vector3.zero, Quaternion.identity);
                m_combatAbilityText.transform.SetParent(SingletonMono<CombatUIController>.Instance.HudIndicators, true);
                m_combatAbilityText.GetComponent<Text>().text = LS.Get(m_configAbility.Text);
            }
            else
            {
                m_combatAbilityText.SetActive(true);
            }
            LeanTween.cancel(m_combatAbilityText);
            LeanTween.scale(m_combatAbilityText, Vector3.one*1.2f, 0.6f).setFrom(Vector3.one).setLoopPingPong(1).setEase(LeanTweenType.easeInElastic);
            m_combatAbilityTextShown = true;
        }
    }

    /// <summary>
    /// Swaps the shown message to the success or failure slot, hiding the other one if it was
    /// showing. It then records what LateUpdate needs to place and blink it.
    /// </summary>
    protected void ShowAbilityTargetMsg(Vector3 position, CombatUnit unit, bool success)
    {
        if (m_combatAbilityTargetMessages == null)
        {
            m_combatAbilityTargetMessages = new GameObject[2];
            m_combatAbilityTargetMessages[0] = null;
            m_combatAbilityTargetMessages[1] = null;
        }

        int arrayIndex = success ? 0 : 1;

        if (m_combatAbilityTargetMessages[arrayIndex] == null)
        {
            m_combatAbilityTargetMessages[arrayIndex] = Utilities.InstantiateAsset(
                success ? UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatIncoming : UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatOutOfRange, 
                Vector3.zero, Quaternion.identity);
            m_combatAbilityTargetMessages[arrayIndex].transform.SetParent(SingletonMono<CombatUIController>.Instance.HudIndicators.transform, true);
        }
        if (m_combatAbilityTargetMsg != null && m_combatAbilityTargetMsg != m_combatAbilityTargetMessages[arrayIndex])
        {
            m_combatAbilityTargetMsg.SetActive(false);
        }
        m_combatAbilityTargetMsgSpeed = success ? 3f : 4f;
        m_combatAbilityTargetMsg = m_combatAbilityTargetMessages[arrayIndex];
        m_combatAbilityTargetMsg.SetActive(true);
        m_combatAbilityTargetMsgEnabled = true;
        m_combatAbilityTargetMsgTime = Time.time;
        m_combatAbilityTargetMsgUnit = unit;
        m_combatAbilityTargetMsgPos = position;
    }


    /// <summary>
    /// Completes a targeted ability at the chosen point. The player leaves target mode first. Each
    /// case validates the target; on failure it gives feedback, schedules DeactivateAbility and
    /// returns before EnableAbility, so no energy is spent.
    /// </summary>
    public void MapTargetClick(Vector3 position)
    {
        if (!m_enemy)
        {
            SetAbilityTargetMode(false);
        }

        switch (m_configAbility.Type)
        {
            case AbilityType.ArtilleryStrike:
                {
                    bool validTarget = ValidateAreaTarget(position);
                    if (!validTarget)
                    {
                        if (!m_enemy)
                        {
                            SingletonMono<CombatUIController>.Instance.ClickInvalidSound();
                            ShowAbilityTargetMsg(position, null, false);
                            // clear show text
                            this.Invoke("DeactivateAbility", 1f);
                        }
                        return;
                    }
                    // The shell starts 140 units above the target, up to 66 units off in X, and 50
                    // to 90 units toward +Z for enemies or −Z for the player.
                    Vector3 spawnPos = position;
                    spawnPos.x += UnityEngine.Random.Range(-66f, 66f);
                    spawnPos.y += 140f;
                    spawnPos.z += Enemy? UnityEngine.Random.Range( 50f,90f): UnityEngine.Random.Range( -50f,-90f );

                    if (!string.IsNullOrEmpty(m_configAbility.Thing))
                    {
                        ConfigWeapon configWeapon = ConfigData.Inst.GetWeapon(m_configAbility.Thing);
                        if (configWeapon != null)
                        {
                            GameObject go = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFAB_WEAPONS + UIPaths.PrefabCombatArtilleryStrike, spawnPos, Quaternion.identity);
                            CombatWeapon effectWeapon = go.GetComponent<CombatWeapon>();
                            effectWeapon.Init(configWeapon, null, null, effectWeapon.transform);
                            effectWeapon.Bombard(position, m_configAbility, this);
                            ShowAbilityTargetMsg(position, null, true);
                        }
                    }
                    else
                    {
                        DebugUtils.DevAssert(false, "thing");
                    }
                }

                break;

            case AbilityType.RPG:
                {
                    Vector3 fireFrom = GetGenericFirePosition();
                    CombatUnit unit;
                    bool validTarget = ValidateUnitTarget(fireFrom, position, true, out unit);
                    if (!validTarget)
                    {
                        if (!m_enemy)
                        {
                            SingletonMono<CombatUIController>.Instance.ClickInvalidSound();
                        }
                        ShowAbilityTargetMsg(position, null, false);
                        // clear show text
                        this.Invoke("DeactivateAbility", 1f);

                        return;
                    }

                    if (!string.IsNullOrEmpty(m_configAbility.Thing))
                    {
                        ConfigWeapon configWeapon = ConfigData.Inst.GetWeapon(m_configAbility.Thing);
                        if (configWeapon != null)
                        {
                            GameObject go = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFAB_WEAPONS + UIPaths.PrefabCombatRPG, fireFrom, Quaternion.identity);
                            CombatWeapon effectWeapon = go.GetComponent<CombatWeapon>();
                            effectWeapon.transform.parent = this.transform;
                            effectWeapon.Init(configWeapon, null, null, effectWeapon.transform);
                            effectWeapon.PrepareRPG(unit, m_configAbility);
                            SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.RPGLaunch);
                            // A non-null unit here follows from ValidateUnitTarget succeeding,
                            // since success needs a unit within EffectArea.
                            unit.EnableAbilityWeaponTargetMode(3);
                        }
                    }
                    else
                    {
                        DebugUtils.DevAssert(false, "thing");
                    }
                }
                break;

            case AbilityType.GasCanister:
                {
                    bool validTarget = ValidateAreaTarget(position);
                    if (!validTarget)
                    {
                        // Unlike the artillery and air strike cases, this failure feedback is
                        // given for either side.
                        SingletonMono<CombatUIController>.Instance.ClickInvalidSound();
                        ShowAbilityTargetMsg(position, null, false);
                        // clear show text
                        this.Invoke("DeactivateAbility", 1f);

                        return;
                    }

                    if (!string.IsNullOrEmpty(m_configAbility.Thing))
                    {
                        ConfigWeapon configWeapon = ConfigData.Inst.GetWeapon(m_configAbility.Thing);
                        if (configWeapon != null)
                        {
                            GameObject go = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFAB_WEAPONS + UIPaths.PrefabCombatGCLauncher, GetGenericFirePosition(), Quaternion.identity);
                            CombatWeapon effectWeapon = go.GetComponent<CombatWeapon>();
                            effectWeapon.transform.parent = this.transform;
                            effectWeapon.Init(configWeapon, null, null, effectWeapon.transform);
                            effectWeapon.PrepareGC(position, m_configAbility, Enemy);
                            SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.GCLaunch);
                        }
                    }
                    else
                    {
                        DebugUtils.DevAssert(false, "thing");
                    }
                }
                break;

            case AbilityType.ScatterMines:
                {
                    bool validTarget = ValidateAreaTarget(position);
                    if (!validTarget)
                    {
                        SingletonMono<CombatUIController>.Instance.ClickInvalidSound();
                        ShowAbilityTargetMsg(position, null, false);
                        // clear show text
                        this.Invoke("DeactivateAbility", 1f);

                        return;
                    }

                    if (!string.IsNullOrEmpty(m_configAbility.Thing))
                    {
                        ConfigWeapon configWeapon = ConfigData.Inst.GetWeapon(m_configAbility.Thing);
                        if (configWeapon != null)
                        {
                            GameObject go = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFAB_WEAPONS + UIPaths.PrefabCombatSMLauncher, GetGenericFirePosition(), Quaternion.identity);
                            CombatWeapon effectWeapon = go.GetComponent<CombatWeapon>();
                            effectWeapon.transform.parent = this.transform;
                            effectWeapon.Init(configWeapon, null, null, effectWeapon.transform);
                            effectWeapon.PrepareSM(position, m_configAbility, Enemy);
                            SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.SMLaunch);
                        }
                    }
                    else
                    {
                        DebugUtils.DevAssert(false, "thing");
                    }
                }
                break;

            case AbilityType.Molotov:
                {
                    Vector3 fireFrom = GetGenericFirePosition();
                    CombatUnit unit;
                    bool validTarget = ValidateUnitTarget(fireFrom, position, false, out unit);
                    if (!validTarget)
                    {
                        SingletonMono<CombatUIController>.Instance.ClickInvalidSound();
                        ShowAbilityTargetMsg(position, null, false);
                        // clear show text
                        this.Invoke("DeactivateAbility", 1f);

                        return;
                    }

                    TutorialEvents.NotifyTutorialCompleted("ct.enemy.bat_tutorial.ability_fight");

                    if (!string.IsNullOrEmpty(m_configAbility.Thing))
                    {
                        ConfigWeapon configWeapon = ConfigData.Inst.GetWeapon(m_configAbility.Thing);
                        if (configWeapon != null)
                        {
                            GameObject go = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFAB_WEAPONS + UIPaths.PrefabCombatMolotov, fireFrom, Quaternion.identity);
                            CombatWeapon effectWeapon = go.GetComponent<CombatWeapon>();
                            effectWeapon.transform.parent = this.transform;
                            effectWeapon.Init(configWeapon, null, null, effectWeapon.transform);
                            effectWeapon.PrepareMolotov(unit, m_configAbility, Enemy);
                            SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.MolotovLaunch);
                            unit.EnableAbilityWeaponTargetMode(3);
                        }
                    }
                    else
                    {
                        DebugUtils.DevAssert(false, "thing");
                    }
                }
                break;

            case AbilityType.AirStrike:
            case AbilityType.AirStrikeMolotov:
                {
                    Vector3 fireFrom = GetGenericFirePosition();
                    CombatUnit unit;
                    bool validTarget = ValidateUnitTarget(fireFrom, position, false, out unit);
                    if (!validTarget)
                    {
                        if (!m_enemy)
                        {
                            SingletonMono<CombatUIController>.Instance.ClickInvalidSound();
                            ShowAbilityTargetMsg(position, null, false);
                            // clear show text
                            this.Invoke("DeactivateAbility", 1f);
                        }
                        return;
                    }

                    // AirStrike uses the plane prefab. AirStrikeMolotov uses the other plane
                    // prefab.
                    string prefabPlaneString = m_configAbility.Type == AbilityType.AirStrike ? UIPaths.PrefabCombatPlane : UIPaths.PrefabCombatRCPlane;

                    CombatPlane pc = Utilities.InstantiateAsset(UIPaths.COMBAT_PREFAB_DRONES + prefabPlaneString,
                                                                Vector3.zero, Quaternion.identity).GetComponent<CombatPlane>();
					pc.Init(m_configAbility, unit);
                    unit.EnableAbilityWeaponTargetMode( timer: 0.1f);

					//the target
					CombatAirStrikeTarget ast = Utilities.InstantiateAsset(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatASTarget, unit.transform.position, Quaternion.identity).GetComponent<CombatAirStrikeTarget>();
					ast.Init(unit, pc);
                }
                break;

            case AbilityType.Turret:
                {
                    bool validTarget = ValidateTargetLocation(position, false);
                    if (!validTarget)
                    {
                        if (!m_enemy)
                        {
                            SingletonMono<CombatUIController>.Instance.ClickInvalidSound();
                            ShowAbilityTargetMsg(position, null, false);
                            // clear show text
                            this.Invoke("DeactivateAbility", 3f);
                        }
                        return;
                    }

                    if (!string.IsNullOrEmpty(m_configAbility.Thing))
                    {
                        ConfigVehicle configVehicle = ConfigData.Inst.GetVehicle(m_configAbility.Thing);
                        if (configVehicle != null)
                        {
                            StateVehicle stateVehicle = new StateVehicle();
                            stateVehicle.CreateEmptyVehicle(m_configAbility.Thing);
                            // The turret is built from an empty vehicle state with the config's
                            // default weapon in its first slot.
                            stateVehicle.AllSlots[0].Weapon.Add(configVehicle.DefaultWeapon);

                            var bunker = SingletonMono<CombatBuilder>.Instance.CreateBunker(stateVehicle, position.x0z(), Quaternion.identity, Enemy);
                            bunker.AbilitySpawnedUnit = true;
                            SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.TurretDrop);
                        }
                    }
                    else
                    {
                        DebugUtils.DevAssert(false, "thing");
                    }
                }
                break;

        }

        // The end time is set again by EnableAbility below, using the same formula.
        if (!Enemy)  // human
        {
            SingletonMono<CombatUIController>.Instance.ClickSound();
            m_abilityInEffect = Time.time + m_configAbility.EffectTime;
        }
        EnableAbility();
    }

    /// <summary>
    /// Abilities fire from 3 units above the turret, or 6.6 units above the unit centre when there
    /// is no turret.
    /// </summary>
    Vector3 GetGenericFirePosition()
    {
        Vector3 fireFrom;
        if (m_turretLocation != null)
        {
            fireFrom = m_turretLocation.position;
            fireFrom.y += 3f;
        }
        else
        {
            fireFrom = UnitCenter;
            fireFrom.y += 6.6f;
        }
        return fireFrom;
    }

    public void MapTargetModeCancel()
    {
        SetAbilityTargetMode(false);
    }

    /// <summary>
    /// Reverts the timed effect of the current ability type and hides the target message and
    /// ability text. EnableAbility schedules it, and the failure paths in MapTargetClick schedule
    /// it to clear their message.
    /// </summary>
    public void DeactivateAbility()
    {
        switch (m_configAbility.Type)
        {
            case AbilityType.Turbo:
                if (m_carPhysics != null)
                {
                    m_carPhysics.MaxSpeed = CarPhysics.OriginalMaxSpeed;
                }
                SetUnitOutline(false, Color.black);
                break;

            case AbilityType.RadioSilence:
                this.SpawnState = UnitSpawnState.Visible;
                if (m_radioSilencePS != null)
                {
                    m_radioSilencePS.Stop();
                }
                break;

            case AbilityType.HunkerDown:
                m_shield = 1.0f;
                SetUnitOutline(false, Color.black);
                break;

            case AbilityType.Ramming:
                if (m_rammingMode)
                {
                    SetUnitOutline(false, Color.black);
                    m_rammingMode = false;
                    // Boosted mass is removed 2 seconds later by the scheduled CancelRammingMass.
                    // The flag is cleared first, so SetRammingSpeed(false) below restores only the
                    // speed.
                    if (m_rammingMass)
                    {
                        this.Invoke("CancelRammingMass", 2f);
                        m_rammingMass = false;
                    }
                    this.SetRammingSpeed(false);
                	Route.DestroyRoute();
                }
                break;

            default:
                break;
        }
        // kill the "clicks please" if showing
        if (m_combatAbilityTargetMsg != null)
        {
            m_combatAbilityTargetMsg.SetActive(false);
        }
        m_combatAbilityTargetMsgEnabled = false;

        // kill the "ability active"
        m_combatAbilityTextShown = false;
        if (m_combatAbilityText != null)
        {
            m_combatAbilityText.SetActive(false);
        }
    }
    public bool HasAbility()
    {
        return m_configAbility == null ? false : true;
    }

    /// <summary>
    /// Acts only while the unit is not visible, as when radio silence is active.
    /// </summary>
    public override void CancelRadioSilence()
    {
        if (SpawnState != UnitSpawnState.Visible)
        {
            DeactivateAbility();
        }
    }

    public override void CancelStillAbility()
    {
        CancelRadioSilence();
    }

    /// <summary>
    /// Damage is the ability's Effect times a speed term (speed over original max ×
    /// RammingSpeedFactor) plus a size term (size difference / 100 × RammingSizeFactor), floored at
    /// 1. Example: equal sizes, half of original max speed, factor 1 and Effect 100 give 50. The
    /// ability then ends and a hit effect spawns at the contact point.
    /// </summary>
    public void RammingHit(Vector3 position, CombatVehicle targetVeh, float speed)
    {
        if (m_carPhysics != null && targetVeh != null)
        {
            float speedMultiplier = (speed / m_carPhysics.OriginalMaxSpeed) * ConfigData.Inst.Consts.RammingSpeedFactor;
            float sizeMultiplier = ((m_configVehicle.SizeFactor - targetVeh.ConfigVehicle.SizeFactor) / 100) * ConfigData.Inst.Consts.RammingSizeFactor;
            targetVeh.DoRammingDamage(this, Mathf.Max(1f, (m_configAbility.Effect * (speedMultiplier + sizeMultiplier))));
            DeactivateAbility();

            //spawn ramming particle
            var go = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFAB_PARTICLES + UIPaths.ParticlesRammingHit, this.UnitCenter, Quaternion.identity);
            go.transform.position = position;
        }
    }

    /// <summary>
    /// Enabling multiplies max speed by the ability's Speed and mass by its EffectArea; disabling
    /// divides them back. The two flags make repeated calls apply each change only once.
    /// </summary>
    public void SetRammingSpeed(bool enable)
    {
        if (m_carPhysics != null)
        {
            if (enable)
            {
                if (!m_rammingSpeed)
                {
                    m_carPhysics.MaxSpeed = CarPhysics.MaxSpeed * m_configAbility.Speed;
                    m_rammingSpeed = true;
                }
                if (!m_rammingMass)
                {
                    m_rigidbody.mass *= m_configAbility.EffectArea;
                    m_rammingMass = true;
                }
            }
            else
            {
                if (m_rammingSpeed)
                {
                    m_carPhysics.MaxSpeed = CarPhysics.MaxSpeed / m_configAbility.Speed;
                    m_rammingSpeed = false;
                }
                if (m_rammingMass)
                {
                    CancelRammingMass();
                    m_rammingMass = false;
                }
            }
        }
    }

    /// <summary>
    /// Called directly from SetRammingSpeed or by name through Invoke in DeactivateAbility.
    /// </summary>
    public void CancelRammingMass()
    {
        m_rigidbody.mass /= m_configAbility.EffectArea;
    }

    public void RouteTo(Vector3 pos)
    {
        Route.RouteTo(pos);
    }

    #region debug
    /// <summary>
    /// Draws path search debug data only when the application singleton exists and reports a
    /// development build.
    /// </summary>
    protected void OnDrawGizmos()
    {
        if (SingletonMonoPersistent<GameApplication>.Created)
        {
            if( SingletonMonoPersistent<GameApplication>.Instance.DevelopmentBuild() )
            {
                if (m_debugCost)
                {
                    Gizmos.color = Color.white;
                    for (int i = 0; i < m_pathClient.Agent.DebugPathBufferLast; i++)
                    {
                        Vector3 v = SingletonMono<PathGrid>.Instance.GridToVector3(m_pathClient.Agent.DebugPathBuffer[i].m_pos);
                        // Costs under 1000 are drawn at 0.02 units per cost. Higher costs get a
                        // fixed 1-unit red marker.
                        if (m_pathClient.Agent.DebugPathBuffer[i].m_costSoFar < 1000f)
                        {
                            Gizmos.color = Color.white;
                            Gizmos.DrawLine(v, v + new Vector3(0, m_pathClient.Agent.DebugPathBuffer[i].m_costSoFar * .02f, 0));
                        }
                        else
                        {
                            Gizmos.color = Color.red;
                            Gizmos.DrawLine(v, v + new Vector3(0, 1f, 0));
                        }
                    }
                }

                if (m_debugEstimatedCost)
                {
                    Gizmos.color = Color.white;
                    for (int i = 0; i < m_pathClient.Agent.DebugPathBufferLast; i++)
                    {
                        Vector3 v = SingletonMono<PathGrid>.Instance.GridToVector3(m_pathClient.Agent.DebugPathBuffer[i].m_pos);
                        Gizmos.DrawLine(v, v + new Vector3(0, m_pathClient.Agent.DebugPathBuffer[i].m_estimatedTotalCost * .1f, 0));
                    }
                }
            }
        }


    }
    #endregion
}
