/*
 * Builds the combat scene from a map configuration. Start picks the map setup (the application's,
 * or a built-in test default), decides whether a map already in the scene is reused, and records
 * the frame; FixedUpdate then calls Build once, on a later frame. Build loads and prepares the map
 * (rotation and variation pruning, lights, path areas, terrain raycast, locator lists), creates
 * the fog of war and the AI objects, then places enemy units, allied and player units, bunkers and
 * camps on named locator transforms. Locator names carry the placement rules: the text after the
 * first underscore names an AI group or vehicle class, or gives a numeric index matched against a
 * unit's FriendlyIdx. Units claim locators from the shared lists, many unclaimed locators are
 * destroyed, and the AI, camera, unit manager and combat areas are initialised last.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// Singleton MonoBehaviour whose state serves one build: BuildMap fills the locator lists below,
/// and the placement methods remove entries from them as units claim them.
/// </summary>
public class CombatBuilder : SingletonMono<CombatBuilder>
{
    /// <summary>
    /// Assigned in the inspector. Start asserts that it is set, and SetupMapEdge puts it on edge
    /// meshes only on iPad Pro.
    /// </summary>
    [SerializeField]
    private Material m_combatMapEdgeShadows;

    /// <summary>
    /// Every locator whose name starts with "Friendly" and that carries a CombatLocator, bunker and
    /// camp ones included. BuildFriendlyUnits scans it for HQ locators and removes them.
    /// </summary>
    private List<Transform> m_locatorAllFriendly;
    /// <summary>
    /// Friendly vehicle locators, whose names contain neither "Bunker" nor "Camp". The list is
    /// re-sorted by distance before friendly vehicles are placed and shrinks as vehicles claim
    /// entries.
    /// </summary>
    private List<Transform> m_locatorFriendly;
    /// <summary>
    /// Every enemy locator. Build uses it only to find the HQ locators.
    /// </summary>
    private List<Transform> m_locatorAllEnemy;
    /// <summary>
    /// Enemy vehicle locators, interleaved by SortEnemyLocators and then replaced by the list that
    /// CAIMain.GroupVehicles returns through its out parameter.
    /// </summary>
    private List<Transform> m_locatorEnemy;
    /// <summary>
    /// This list and the three below are found by the "FriendlyBunker", "EnemyBunker",
    /// "FriendlyCamp" and "EnemyCamp" name prefixes. BuildBunkers and BuildCamps remove entries as
    /// structures take them.
    /// </summary>
    private List<Transform> m_bunkerLocatorFriendly;
    private List<Transform> m_bunkerLocatorEnemy;
    private List<Transform> m_campLocatorFriendly;
    private List<Transform> m_campLocatorEnemy;
    /// <summary>
    /// FixedUpdate sets this right after Build returns, so Build runs at most once.
    /// </summary>
    private bool m_mapBuilt;
    /// <summary>
    /// Start clears this when an object named like the map prefab already exists in the scene.
    /// BuildMap then reuses that object instead of loading the prefab.
    /// </summary>
    private bool m_instantiateMap = true;

    public bool MapBuilt
    {
        get { return m_mapBuilt; }
    } 
		
    private CombatMapSetup m_mapSetupDefault;

    /// <summary>
    /// The setup held by GameApplication takes precedence, and the default built in Start is used
    /// only when there is none. With no application setup, this returns null until Start has
    /// created the default.
    /// </summary>
    public CombatMapSetup MapSetup
    {
        get
        {
            return SingletonMonoPersistent<GameApplication>.Instance.MapSetup == null ? m_mapSetupDefault : SingletonMonoPersistent<GameApplication>.Instance.MapSetup;
        }
    }

    /// <summary>
    /// Read from the map's parameters child in BuildMap. BuildFOW and the camera setup in Build
    /// depend on it.
    /// </summary>
    private CombatMapParameters m_combatMapParameters;

    public GameObject Map
    {
        get { return m_map; }
    }

    private GameObject m_map;
    private CombatMap m_combatMap;
    /// <summary>
    /// The single markers container of the map, which Build passes to the AI's PostInit.
    /// </summary>
    private Transform m_markers;
    private AIManager m_aiManager;
    private CAIMain m_aiMain;
    private ConfigCombatMap m_configCombatMap;

    /// <summary>
    /// Time.frameCount at Start. FixedUpdate compares against it to delay the build by at least one
    /// frame.
    /// </summary>
    private int m_startFrame;

    protected void Start()
    {
        bool doDebug = true;
        DebugUtils.Assert(m_combatMapEdgeShadows != null, "m_combatMapEdgeShadows");
        // Config data must already be loaded; doDebug only supplies the value that IsLoaded is
        // compared with.
        DebugUtils.Assert(ConfigManager.Instance.IsLoaded == doDebug, "must have ConfigData");

        // The fallback setup is filled from the test-level constants. MapSetup returns it whenever
        // GameApplication holds no setup of its own.
        m_mapSetupDefault = new CombatMapSetup();
        m_mapSetupDefault.m_mapID = ConfigConsts.Inst.DefaultTestLevel;
        m_mapSetupDefault.m_battleType = ConfigConsts.Inst.DefaultTestLevelFOW?BattleType.FogOfWar:BattleType.Normal;
        m_mapSetupDefault.m_aiStrategy = ConfigConsts.Inst.DefaultTestLevelAIStrategy;
        m_mapSetupDefault.m_aiLevel = ConfigConsts.Inst.DefaultTestLevelAILevel;
        m_mapSetupDefault.m_aiRandomSeed = ConfigConsts.Inst.DefaultTestLevelRndSeed;
        m_mapSetupDefault.m_battleID = "bat_boss_01";
        m_mapSetupDefault.m_battleName = string.Empty;
        m_mapSetupDefault.m_statePOI = null;

        // MapSetup is read only after m_mapSetupDefault exists, so the fallback is available here.
        m_configCombatMap = ConfigData.Inst.GetCombatMap(MapSetup.m_mapID);
        DebugUtils.Assert(m_configCombatMap != null, "no combat map: " + MapSetup.m_mapID);

        // A scene that already holds an object named like the prefab keeps it for BuildMap.
        // Otherwise every CombatMap in the scene is destroyed, so that only the map loaded later
        // remains.
        if (GameObject.Find(m_configCombatMap.PrefabName) != null)
        {
            m_instantiateMap = false;
        }
        else
        {
            CombatMap[] combatMaps = FindObjectsOfType(typeof(CombatMap)) as CombatMap[];
            for (int i = combatMaps.Length - 1; i >= 0; --i)
            {
                Destroy(combatMaps[i].gameObject);
            }
        }

        m_startFrame = Time.frameCount;
    }

    protected void FixedUpdate()
    {
        // skip the frame in which the builder was started
        if (!m_mapBuilt && m_startFrame != Time.frameCount)
        {
            // FixedUpdate can run zero or several times per frame, so the frame number rather than
            // the call count decides. Destroy completes at the end of a frame, so the CombatMap
            // objects destroyed in Start are gone before Build runs.
            Build(MapSetup);
            m_mapBuilt = true;
        }
    }

    /// <summary>
    /// The order of steps matters. BuildMap creates m_map, the locator lists and
    /// m_combatMapParameters that BuildFOW and every later step use, and BuildAI must run before
    /// m_aiMain.GroupVehicles. Enemy vehicles are created before friendly units because
    /// SortLocators orders friendly locators by distance from the average position of the enemy
    /// vehicles.
    /// </summary>
    private void Build(CombatMapSetup mapSetup)
    {
        // Only quarter turns are accepted, because DeleteRotations, FindContainer and the
        // translation after rotating in BuildMap handle only these four values.
        DebugUtils.Assert(m_configCombatMap.Rotation == 0 || m_configCombatMap.Rotation == 90 || m_configCombatMap.Rotation == 180 || m_configCombatMap.Rotation == 270, "rotation has to be 0, 90, 180 or 270");

        BuildMap(mapSetup);
        BuildFOW(mapSetup);
        
        StateGarage.Inst.InitFriendlyVehicleSetup();

        // An enemy garage supplied with the setup is used as it is. Otherwise a fresh one is
        // generated and stored on the setup object, so MapSetup carries it from then on.
        if (mapSetup.m_stateEnemyGarage == null)
        {
            mapSetup.m_stateEnemyGarage = new StateGarage();
            mapSetup.m_stateEnemyGarage.InitEnemyVehicleSetup();
        }
        
        // Enemy units are split by the UnitType of their config into vehicles, bunkers and camps;
        // Build does not place units of any other type.
        List<StateVehicle> allEnemyVehicles = mapSetup.m_stateEnemyGarage.InternalVehicles;
        List<StateVehicle> enemyVehicles = allEnemyVehicles.FindAll(delegate(StateVehicle unit)
        {
            return ConfigData.Inst.GetVehicle(unit.VehicleID).UnitType == UnitType.Vehicle;
        });

        List<StateVehicle> stateBunkers = allEnemyVehicles.FindAll(delegate(StateVehicle unit)
        {
            return ConfigData.Inst.GetVehicle(unit.VehicleID).UnitType == UnitType.Bunker;

        });

        List<StateVehicle> stateCamps = allEnemyVehicles.FindAll(delegate(StateVehicle unit)
        {
            return ConfigData.Inst.GetVehicle(unit.VehicleID).UnitType == UnitType.Camp;

        });

        BuildAI(true);

        //////////////////////////////////////////////////////////////////////////
        // HQ
        //////////////////////////////////////////////////////////////////////////
        enemyVehicles = m_aiMain.GroupVehicles(MapSetup, enemyVehicles, m_locatorEnemy, mapSetup.m_stateEnemyGarage.AIGroupCommands, out m_locatorEnemy);

        // Only one enemy HQ slot is kept. The scan runs backwards, so the last matching locator in
        // m_locatorAllEnemy is kept in groupHQBunkerEnemy and any earlier ones are destroyed.
        // Every HQ locator is taken out of the vehicle, bunker and camp lists so ordinary units
        // cannot claim it; m_locatorAllEnemy itself is left unchanged.
        bool buriedHQ = false;
        List<Transform> groupHQBunkerEnemy = new List<Transform>();
        for (int i = m_locatorAllEnemy.Count - 1; i >= 0; i--)
        {
            CombatLocator locator = m_locatorAllEnemy[i].GetComponent<CombatLocator>();
            if (locator != null)
            {
                if (locator.name == "Enemy_HQ0" || locator.name == "EnemyCamp_HQ0" || locator.name == "EnemyBunker_HQ0")
                {
                    m_locatorEnemy.Remove(locator.transform);
                    m_bunkerLocatorEnemy.Remove(locator.transform);
                    m_campLocatorEnemy.Remove(locator.transform);

                    if (buriedHQ)
                    {
                        Destroy(locator.gameObject);
                    }
                    else
                    {
                        groupHQBunkerEnemy.Add(locator.transform);
                    }
                    buriedHQ = true;
                }
            }
        }
        // The HQ slot goes to the first enemy unit whose config class is Hq, trying bunkers, then
        // camps, then vehicles. Its AIGroup is set to "HQ0", which equals the suffix of an "…_HQ0"
        // locator, the match that BuildBunkers and BuildCamps need for enemy structures. The unit
        // is then removed from its list so the general pass below does not build it a second time.
        if (buriedHQ)
        {
            foreach (StateVehicle stateBunker in stateBunkers)
            {
                ConfigVehicle configVehicle = ConfigData.Inst.GetVehicle(stateBunker.VehicleID);
                DebugUtils.DevAssert(configVehicle != null, "configVehicle");
                if (configVehicle != null && configVehicle.Class == VehicleClass.Hq && configVehicle.UnitType == UnitType.Bunker)
                {
                    List<StateVehicle> groupHQBunkerStateEnemy = new List<StateVehicle>();
                    stateBunker.AIGroup = CAIMain.GroupType.HQ0.ToString();
                    groupHQBunkerStateEnemy.Add(stateBunker);
                    BuildBunkers(groupHQBunkerEnemy, groupHQBunkerStateEnemy, true, false);
                    stateBunkers.Remove(stateBunker);
                    buriedHQ = false;
                    break;
                }
            }

            if (buriedHQ)
            {
                foreach (StateVehicle stateCamp in stateCamps)
                {
                    ConfigVehicle configVehicle = ConfigData.Inst.GetVehicle(stateCamp.VehicleID);
                    DebugUtils.DevAssert(configVehicle != null, "configVehicle");
                    if (configVehicle != null && configVehicle.Class == VehicleClass.Hq && configVehicle.UnitType == UnitType.Camp)
                    {
                        List<StateVehicle> groupHQBunkerStateEnemy = new List<StateVehicle>();
                        stateCamp.AIGroup = CAIMain.GroupType.HQ0.ToString();
                        groupHQBunkerStateEnemy.Add(stateCamp);
                        BuildCamps(groupHQBunkerEnemy, groupHQBunkerStateEnemy, true, false);
                        stateCamps.Remove(stateCamp);
                        buriedHQ = false;
                        break;
                    }
                }
            }

            if (buriedHQ)
            {
                foreach (StateVehicle stateEnemy in enemyVehicles)
                {
                    ConfigVehicle configVehicle = ConfigData.Inst.GetVehicle(stateEnemy.VehicleID);
                    DebugUtils.DevAssert(configVehicle != null, "configVehicle");
                    if (configVehicle != null && configVehicle.Class == VehicleClass.Hq && configVehicle.UnitType == UnitType.Vehicle)
                    {
                        List<StateVehicle> groupHQVehicleStateEnemy = new List<StateVehicle>();
                        stateEnemy.AIGroup = CAIMain.GroupType.HQ0.ToString();
                        groupHQVehicleStateEnemy.Add(stateEnemy);
                        BuildVehicles(groupHQBunkerEnemy, groupHQVehicleStateEnemy, true, false);
                        enemyVehicles.Remove(stateEnemy);
                        buriedHQ = false;
                        break;
                    }
                }
            }
        }
        // No enemy unit has the Hq class, so the reserved locator is destroyed.
        if (buriedHQ)
        {
            Destroy(groupHQBunkerEnemy[0].gameObject);
        }

        //////////////////////////////////////////////////////////////////////////
        BuildVehicles(m_locatorEnemy, enemyVehicles, true, true);
        // Allied units stored in the enemy garage go onto friendly locators before the player's
        // active vehicles. The count check matters because BuildFriendlyUnits asserts that its
        // list is not empty.
        if (mapSetup.m_stateEnemyGarage.FriendlyVehicles.Count > 0)
        {
            BuildFriendlyUnits(mapSetup.m_stateEnemyGarage.FriendlyVehicles);
        }
        BuildFriendlyUnits(StateGarage.Inst.GetActiveVehicles());

        // These calls place the remaining enemy bunkers and camps and destroy the locators they
        // leave unused.
        BuildBunkers(m_bunkerLocatorEnemy, stateBunkers, true, true);
        BuildCamps(m_campLocatorEnemy, stateCamps, true, true);

        // fix up different AI's
        m_aiMain.PostInit(m_aiManager, null, "Main", m_markers, MapSetup);

        // camera positioning & limiting
        SingletonMono<CameraManager>.Instance.CameraParameters = m_combatMapParameters.MapCameraParameters;
        // The start position averages the friendly vehicles, so the camera is set up only after
        // every unit has been placed.
        SingletonMono<CameraManager>.Instance.Init(GetCameraStartPosition());

        // update fog once for the friendly units
        foreach (CombatUnit unit in SingletonMono<CombatUnitManager>.Instance.FriendlyUnits)
        {
            unit.UpdateFOW();
        }

        SingletonMono<CombatMain>.Instance.PostBuildInit();
        SingletonMono<CombatUnitManager>.Instance.PostBuildInit();

        // As the last step, every CombatArea under the map is flagged through RecreateOnUpdate,
        // after all units and structures exist.
        CombatArea[] combatAreas = m_map.GetComponentsInChildren<CombatArea>();
        for (int i = 0; i < combatAreas.Length; ++i)
        {
            combatAreas[i].RecreateOnUpdate();
        }
    }
    /// <summary>
    /// Places one batch of friendly units, split by config UnitType into vehicles, bunkers and
    /// camps. Build may call it twice, once for allied units from the enemy garage and once for the
    /// player's active vehicles.
    /// </summary>
    private void BuildFriendlyUnits(List<StateVehicle> friendlyUnits)
    {
        List<StateVehicle> friendlyVehicles = friendlyUnits.FindAll(delegate(StateVehicle unit)
        {
            return ConfigManager.Instance.ConfigData.GetVehicle(unit.VehicleID).UnitType == UnitType.Vehicle;
        });
        List<StateVehicle> friendlyBunkers = friendlyUnits.FindAll(delegate(StateVehicle unit)
        {
            return ConfigManager.Instance.ConfigData.GetVehicle(unit.VehicleID).UnitType == UnitType.Bunker;

        });
        List<StateVehicle> friendlyCamps = friendlyUnits.FindAll(delegate(StateVehicle unit)
        {
            return ConfigManager.Instance.ConfigData.GetVehicle(unit.VehicleID).UnitType == UnitType.Camp;

        });

        DebugUtils.Assert(friendlyUnits.Count != 0, "number of friendly units == 0");

        //////////////////////////////////////////////////////////////////////////
        // if HQ builtin (location_friendly)
        //////////////////////////////////////////////////////////////////////////
        Transform locationFriendlyHQ = null;
        // Friendly HQ locators ("Friendly_Hq", "FriendlyCamp_Hq", "FriendlyBunker_Hq") are handled
        // here. The last one in list order is kept and earlier ones are destroyed. Each is removed
        // from all four friendly lists, m_locatorAllFriendly included, and the reverse loop keeps
        // RemoveAt indices valid. A second call therefore finds no HQ locator, and HQ units of
        // that batch go through the general pass.
        for (int i = m_locatorAllFriendly.Count - 1; i >= 0; i--)
        {
            CombatLocator locator = m_locatorAllFriendly[i].GetComponent<CombatLocator>();
            if (locator != null)
            {
                if (locator.name == "Friendly_Hq" || locator.name == "FriendlyCamp_Hq" || locator.name == "FriendlyBunker_Hq")
                {
                    if (locationFriendlyHQ != null)
                    {
                        Destroy(m_locatorAllFriendly[i].gameObject);
                    }
                    else
                    {
                        locationFriendlyHQ = m_locatorAllFriendly[i];
                    }
                    m_locatorFriendly.Remove(m_locatorAllFriendly[i]);
                    m_campLocatorFriendly.Remove(m_locatorAllFriendly[i]);
                    m_bunkerLocatorFriendly.Remove(m_locatorAllFriendly[i]);
                    m_locatorAllFriendly.RemoveAt(i);
                }
            }
        }

        // The kept locator is offered to an Hq-class bunker first, then a camp, then a vehicle,
        // and clearing locationFriendlyHQ stops the later searches. BuildBunkers and BuildVehicles
        // fall back to index 0, so they always use this single locator. BuildCamps places the camp
        // only if its FriendlyIdx is -1, since the HQ locator name has no number. Camps and
        // vehicles get AIGroup "HQ0"; the bunker does not.
        if (locationFriendlyHQ != null)
        {
            List<Transform> groupHQ = new List<Transform>();
            groupHQ.Add(locationFriendlyHQ);

            foreach (StateVehicle stateBunker in friendlyBunkers)
            {
                ConfigVehicle configVehicle = ConfigData.Inst.GetVehicle(stateBunker.VehicleID);
                DebugUtils.DevAssert(configVehicle != null, "configVehicle");
                if (configVehicle != null && configVehicle.Class == VehicleClass.Hq && configVehicle.UnitType == UnitType.Bunker)
                {
                    List<StateVehicle> groupHQBunker = new List<StateVehicle>();
                    groupHQBunker.Add(stateBunker);
                    BuildBunkers(groupHQ, groupHQBunker, false, false);
                    friendlyBunkers.Remove(stateBunker);
                    locationFriendlyHQ = null;
                    break;
                }
            }

            if (locationFriendlyHQ != null)
            {
                foreach (StateVehicle stateCamp in friendlyCamps)
                {
                    ConfigVehicle configVehicle = ConfigData.Inst.GetVehicle(stateCamp.VehicleID);
                    DebugUtils.DevAssert(configVehicle != null, "configVehicle");
                    if (configVehicle != null && configVehicle.Class == VehicleClass.Hq && configVehicle.UnitType == UnitType.Camp)
                    {
                        List<StateVehicle> groupHQBunkerStateEnemy = new List<StateVehicle>();
                        stateCamp.AIGroup = CAIMain.GroupType.HQ0.ToString();
                        groupHQBunkerStateEnemy.Add(stateCamp);
                        BuildCamps(groupHQ, groupHQBunkerStateEnemy, false, false);
                        friendlyCamps.Remove(stateCamp);
                        locationFriendlyHQ = null;
                        break;
                    }
                }
            }

            if (locationFriendlyHQ != null)
            {
                foreach (StateVehicle stateFriendly in friendlyVehicles)
                {
                    ConfigVehicle configVehicle = ConfigData.Inst.GetVehicle(stateFriendly.VehicleID);
                    DebugUtils.DevAssert(configVehicle != null, "configVehicle");
                    if (configVehicle != null && configVehicle.Class == VehicleClass.Hq && configVehicle.UnitType == UnitType.Vehicle)
                    {
                        List<StateVehicle> groupHQ_v = new List<StateVehicle>();
                        stateFriendly.AIGroup = CAIMain.GroupType.HQ0.ToString();
                        groupHQ_v.Add(stateFriendly);
                        BuildVehicles(groupHQ, groupHQ_v, false, false);
                        friendlyVehicles.Remove(stateFriendly);
                        locationFriendlyHQ = null;
                        break;
                    }
                }
            }
        }
        // No friendly unit took the HQ locator, so it is destroyed.
        if (locationFriendlyHQ != null)
        {
            Destroy(locationFriendlyHQ.gameObject);
        }

        // sort FriendlyLocators by distance from enemyVehicles units
        m_locatorFriendly = SortLocators(m_locatorFriendly);

        // Because the list has just been sorted, the neutral and index-0 fallbacks in
        // BuildVehicles pick the locator nearest the enemy average.
        BuildVehicles(m_locatorFriendly, friendlyVehicles, false, true);
        BuildBunkers(m_bunkerLocatorFriendly, friendlyBunkers, false, true);
        BuildCamps(m_campLocatorFriendly, friendlyCamps, false, true);
    }

    /// <summary>
    /// The order of steps matters. Container lookups use the suffixed names before DeleteRotations
    /// and DeleteVariations strip them. Breakable path areas are moved under the map before it is
    /// rotated, so they turn with it. PathGrid areas are refreshed after the rotation and
    /// translation, and the terrain raycast is initialised before any unit asks it for a height.
    /// </summary>
    private void BuildMap(CombatMapSetup mapSetup)
    {
        if (m_instantiateMap)
        {
            m_map = SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.InstantiateBundledAsset("Assets/" + UIPaths.BUNDLED_PREFAB_MAPS + m_configCombatMap.PrefabName + ".prefab",
                Vector3.zero,
                Quaternion.identity,
                SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant, 
                AssetBundleManager.AssetType.Normal);
            if (m_map == null)
            {
                // fallback to default CM_001
                DebugUtils.DevAssert(false, "map not found: " + m_configCombatMap.PrefabName);
                m_map = SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.InstantiateBundledAsset("Assets/" + UIPaths.BUNDLED_PREFAB_MAPS + "CM_001.prefab",
                    Vector3.zero,
                    Quaternion.identity,
                    SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant, 
                    AssetBundleManager.AssetType.Normal);
            	DebugUtils.Assert(m_map != null, "can't find a combat map");
            }
        }
        else
        {
            m_map = GameObject.Find(m_configCombatMap.PrefabName);
        }
        // A map reused from the scene must carry a CombatMap component, just as a loaded prefab
        // must.
        m_combatMap = m_map.GetComponent<CombatMap>();
        DebugUtils.Assert(m_combatMap != null, "no CombatMap in combat map prefab");

        // Exactly one placeholders container and one markers container are expected; checkErrors
        // asserts a count of one, and only the first entry is used.
        List<Transform> containersPlaceholders = FindContainer(m_map.transform, UIPaths.ObjectPlaceholders, true);
        m_markers = FindContainer(m_map.transform, UIPaths.ObjectMarkers, true)[0];

        // delete rotations
        DeleteRotations(m_map.transform, m_configCombatMap.Rotation);

        // delete variations
        DeleteVariations(m_map.transform, m_configCombatMap.Variation);

        // GetComponentsInChildren skips inactive objects by default, so lights in branches that
        // DeleteRotations or DeleteVariations deactivated are not counted or changed.
        Light[] lights = m_map.GetComponentsInChildren<Light>();

        // count directional lights and exclude the alternative render layer
        int numDirLights = 0;
        // If the layer named UIPaths.LayerAltRender had index 8, the mask would be 1 << 8 = 256,
        // and AND-ing each cullingMask with its complement clears only that bit.
        int layerAltRender = 1 << LayerMask.NameToLayer(UIPaths.LayerAltRender);
        for (int i = 0; i < lights.Length; ++i)
        {
            if (lights[i].type == LightType.Directional)
            {
                numDirLights++;
            }
            lights[i].cullingMask &= ~layerAltRender;
        }
        DebugUtils.DevAssert(numDirLights == 1, "More than one directional light (or none) in the map prefab");

        foreach (Light lg in lights)
        {
            lg.renderMode = LightRenderMode.ForcePixel;
        }

        // prepare breakable path areas
        PrepareBreakablePAs();

        // rotate map prefab
        m_map.transform.Rotate(0, m_configCombatMap.Rotation, 0);

        // translate rotated map to [0, 0] coordinates
        if (m_configCombatMap.Rotation == 270 || m_configCombatMap.Rotation == 180)
        {
            // Rotate turns the map about the world Y axis through the origin. At 90 degrees its x
            // extent swings to negative z, at 270 its z extent swings to negative x, and at 180
            // both happen. The map is therefore moved along the affected axes, using the camera
            // manager's map width and height as absolute coordinates.
            m_map.transform.SetX(SingletonMono<CameraManager>.Instance.MapWidth);
        }
        if (m_configCombatMap.Rotation == 90 || m_configCombatMap.Rotation == 180)
        {
            m_map.transform.SetZ(SingletonMono<CameraManager>.Instance.MapHeight);
        }

        // update path areas
        SingletonMono<PathGrid>.Instance.UpdateAllPathAreas();

        // The prefix "Friendly" also matches "FriendlyBunker…" and "FriendlyCamp…", so the two
        // all-lists hold every locator of a side. The vehicle lists then drop names containing
        // "Bunker" or "Camp", and FilterLocators keeps only transforms that carry a CombatLocator.
        m_locatorAllFriendly = FilterLocators(Utilities.FindChildObjectsNameStartsWith(containersPlaceholders[0], "Friendly", true));
        m_locatorAllEnemy = FilterLocators(Utilities.FindChildObjectsNameStartsWith(containersPlaceholders[0], "Enemy", true));

        m_locatorFriendly = m_locatorAllFriendly.FindAll(loc => !loc.name.Contains("Bunker") && !loc.name.Contains("Camp"));
        m_locatorEnemy = m_locatorAllEnemy.FindAll(loc => !loc.name.Contains("Bunker") && !loc.name.Contains("Camp"));

        // Interleaves the enemy vehicle locators by position cell before the AI groups them.
        SortEnemyLocators(ref m_locatorEnemy);

        m_bunkerLocatorFriendly = FilterLocators(Utilities.FindChildObjectsNameStartsWith(containersPlaceholders[0], "FriendlyBunker", true));
        m_bunkerLocatorEnemy = FilterLocators(Utilities.FindChildObjectsNameStartsWith(containersPlaceholders[0], "EnemyBunker", true));

        m_campLocatorFriendly = FilterLocators(Utilities.FindChildObjectsNameStartsWith(containersPlaceholders[0], "FriendlyCamp", true));
        m_campLocatorEnemy = FilterLocators(Utilities.FindChildObjectsNameStartsWith(containersPlaceholders[0], "EnemyCamp", true));

        // delete map cost helper
        Transform mapCostHelper = m_map.transform.Find(UIPaths.ObjectMapCostHelper);
        if (mapCostHelper != null)
        {
            Destroy(mapCostHelper.gameObject);
        }

        // Initialize terrain raycast using the map's "cost texture".
        DebugUtils.DevAssert(m_combatMap.costTexture != null, "the map prefab has to have a map_cost_texture GameObject");
        // Every Create method asks CombatTerrainRaycast for a height, so the cost texture must be
        // set and Init called here, before any placement.
        SingletonMono<CombatTerrainRaycast>.Instance.SetCostTexture(m_combatMap.costTexture);
        SingletonMono<CombatTerrainRaycast>.Instance.Init();

        Transform parameters = Utilities.FindNamedChildObject(m_map.transform, UIPaths.ObjectMapParameters);
        DebugUtils.Assert(parameters != null, "no map_parameters object in the map prefab");
        m_combatMapParameters = parameters.GetComponent<CombatMapParameters>();
        DebugUtils.Assert(m_combatMapParameters != null, "need CombatMapParameters");

        // camera fog parameters
        SingletonMono<CameraManager>.Instance.FogParameters = m_combatMapParameters.MapFogParameters;
        // The main parameters are assigned before CombatMain.Init runs.
        SingletonMono<CombatMain>.Instance.MainParameters = m_combatMapParameters.MapMainParameters;

        SingletonMono<CombatMain>.Instance.Init();

        SetupMapEdge();
        // The unit manager is initialised at the end of the map build, before Build creates any
        // unit.
        SingletonMono<CombatUnitManager>.Instance.Init();
    }

    private List<Transform> FilterLocators(List<Transform> locators)
    {
        // Keeps only transforms whose GameObject carries a CombatLocator, returning a new list.
        return locators.FindAll(loc => loc.gameObject.GetComponent<CombatLocator>() != null);
    }

    /// <summary>
    /// Searches in this order: inside a child named "Rotation_rot&lt;R&gt;", then inside one named
    /// "Variation_var&lt;V&gt;" (each searched recursively by the same rules), then direct name
    /// prefixes from most to least specific. With rotation 90, variation 2 and name N, the prefixes
    /// are "N_rot90_var2", "N_rot90", "N_var2" and then "N". The first non-empty result wins. Only
    /// the outer call asserts, since the recursive calls leave checkErrors false.
    /// </summary>
    private List<Transform> FindContainer(Transform parent, string containerName, bool checkErrors = false)
    {
        List<Transform> container = null;

        Transform rotContainer = Utilities.FindNamedChildObject(parent, "Rotation_rot" + m_configCombatMap.Rotation, true);
        if (rotContainer != null)
        {
            container = FindContainer(rotContainer, containerName);
            if (container != null && container.Count > 0)
            {
                return container;
            }
        }

        Transform varContainer = Utilities.FindNamedChildObject(parent, "Variation_var" + m_configCombatMap.Variation, true);
        if (varContainer != null)
        {
            container = FindContainer(varContainer, containerName);
            if (container != null && container.Count > 0)
            {
                return container;
            }
        }

        if (container == null || container.Count == 0)
        {
            container = Utilities.FindChildObjectsNameStartsWith(parent, containerName + "_rot" + m_configCombatMap.Rotation + "_var" + m_configCombatMap.Variation, true);
            if (container.Count == 0)
            {
                container = Utilities.FindChildObjectsNameStartsWith(parent, containerName + "_rot" + m_configCombatMap.Rotation, true);
                if (container.Count == 0)
                {
                    container = Utilities.FindChildObjectsNameStartsWith(parent, containerName + "_var" + m_configCombatMap.Variation, true);
                    if (container.Count == 0)
                    {
                        container = Utilities.FindChildObjectsNameStartsWith(parent, containerName, true);
                    }
                }
            }
        }

        DebugUtils.Assert(!checkErrors || container != null, "can't find: " + containerName);
        DebugUtils.Assert(!checkErrors || container.Count == 1, "multiple (or none): " + containerName + ", count: " + container.Count);
        return container;
    }

    /// <summary>
    /// Keeps only the content for the given rotation. A child whose name contains
    /// "_rot&lt;rotation&gt;" has the tag removed and is kept without being searched further. A
    /// child tagged with another quarter turn is removed, and any other child is searched
    /// recursively. With rotation 90, "Trees_rot90" becomes "Trees" and "Trees_rot180" is removed.
    /// </summary>
    public void DeleteRotations(Transform parent, int rotation)
    {
        int childCount = parent.childCount;
        string keepTag = "_rot" + rotation;
        // Loop in reverse to avoid skipping transforms when deleting.
        for (int i = childCount - 1; i >= 0; --i)
        {
            Transform child = parent.GetChild(i);
            // Children without a Light end up active, with every descendant activated. A Light
            // child keeps its previous active state unless it is directional or its name contains
            // "_enable"; those are forced active, and "_enable" is removed from any name.
            bool activeSelf = child.gameObject.activeSelf;
            child.gameObject.SetActive(true);
            Light light = child.gameObject.GetComponent<Light>();
            bool isDirLight = (light != null) && (light.type == LightType.Directional);
            child.gameObject.SetActive((light == null) || activeSelf);
            if (light == null)
            {
                Utilities.SetActiveRecursively(child, true);
            }
            if (child.name.Contains("_enable") || isDirLight)
            {
                child.gameObject.SetActive(true);
                child.name = child.name.Replace("_enable", string.Empty);
            }
            // Keep the native rotation prefabs
            if (child.name.Contains(keepTag))
            {
                child.name = child.name.Replace(keepTag, string.Empty);
            }
            // Delete all rotation containers that are different from the one we're using.
            else if (child.name.Contains("_rot0") || child.name.Contains("_rot90") || child.name.Contains("_rot180") || child.name.Contains("_rot270"))
            {
                // Destroy completes only at the end of the frame. Deactivating first keeps the
                // removed branch out of later lookups in the same build that skip inactive
                // objects, such as GetComponentsInChildren<Light> in BuildMap.
                child.gameObject.SetActive(false);
                GameObject.Destroy(child.gameObject);
            }
            else
            {
                DeleteRotations(child, rotation);
            }
        }
    }

    /// <summary>
    /// Keeps children whose text after "_var" parses to keep, with the name cut at "_var", and
    /// removes children whose number differs. Children without "_var" are searched recursively;
    /// children with it are not. With keep 2, "Rock_var2" becomes "Rock" and "Rock_var3" is
    /// removed, while "Tower_variant" fails to parse and is left untouched.
    /// </summary>
    public void DeleteVariations(Transform parent, int keep)
    {
        int childCount = parent.childCount;
        // Loop in reverse to avoid skipping transforms when deleting.
        for (int i = childCount - 1; i >= 0; --i)
        {
            Transform child = parent.GetChild(i);
            int varIndex = child.name.IndexOf("_var");
            if (varIndex != -1)
            {
                int num;
                bool couldParseNum = int.TryParse(child.name.Substring(varIndex + 4), out num);
                if (couldParseNum && num != keep)
                {
                    child.gameObject.SetActive(false);
                    GameObject.Destroy(child.gameObject);
                }
                else if (couldParseNum)
                {
                    child.name = child.name.Truncate(varIndex);
                }
            }
            else
            {
                DeleteVariations(child, keep);
            }
        }
    }    

    /// <summary>
    /// Enemy and friendly placement differ. Enemy vehicles are paired with locators in list order.
    /// Each locator without a vehicle is destroyed regardless of destroyLocators, and vehicles
    /// beyond the locator count are not created. Example: 5 locators and 3 vehicles put vehicles on
    /// locators 0 to 2 and destroy locators 3 and 4.
    /// </summary>
    private void BuildVehicles(List<Transform> allLocators, List<StateVehicle> stateVehicles, bool enemyVehicle, bool destroyLocators = false)
    {
        if (enemyVehicle)
        {
            int numSparedLocators = 0;
            foreach (Transform l in allLocators)
            {
                if ((numSparedLocators + 1) <= stateVehicles.Count)
                {
                    StateVehicle stateVehicle = stateVehicles[numSparedLocators++];
                    CreateVehicle(stateVehicle, l.position, l.rotation, enemyVehicle, UnitType.Vehicle, l);
                }
                else
                {
                    Destroy(l.gameObject);
                }
            }
        }
        else
        {
            // Each friendly vehicle takes the first locator that names its class and has no index,
            // or whose index equals its FriendlyIdx. Failing that, it takes the first locator with
            // neither class nor index, and failing that, locator 0. For a non-Hq vehicle with
            // FriendlyIdx 2 and locators "Friendly_Hq", "Friendly_5" and "Friendly_2", the third
            // is chosen. The chosen locator is removed from the caller's list, and placement stops
            // once the list is empty.
            foreach (StateVehicle stateVehicle in stateVehicles)
            {
                if (allLocators.Count == 0)
                {
                    break;
                }
                ConfigVehicle configVehicle = ConfigData.Inst.GetVehicle(stateVehicle.VehicleID);
                DebugUtils.DevAssert(configVehicle != null, "vehicles: configVehicle null");
                if (configVehicle != null)
                {
                    int specificIdx = -1;
                    int neutralIdx = -1;
                    for (int j = 0; j < allLocators.Count; ++j)
                    {
                        VehicleClass vehicleClass = GetFriendlyClass(allLocators[j]);
                        int friendlyIdx = GetFriendlyIdx(allLocators[j]);
                        if ((friendlyIdx == -1 && vehicleClass == configVehicle.Class) || // unique
                            (friendlyIdx != -1 && friendlyIdx == stateVehicle.FriendlyIdx)) // equals
                        {
                            specificIdx = j;
                            break;
                        }
                        if (vehicleClass == VehicleClass.None && friendlyIdx == -1 && neutralIdx == -1)
                        {
                            neutralIdx = j;
                        }
                    }
                    if (specificIdx == -1)
                    {
                        specificIdx = neutralIdx;
                    }
                    if (specificIdx == -1)
                    {
                        specificIdx = 0;
                    }
                    CreateVehicle(stateVehicle, allLocators[specificIdx].position, allLocators[specificIdx].rotation, enemyVehicle, UnitType.Vehicle, allLocators[specificIdx]);
                    allLocators.RemoveAt(specificIdx);
                }
            }

            if (destroyLocators)
            {
                for (int i = 0; i < allLocators.Count; ++i)
                {
                    Destroy(allLocators[i].gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Returns null when the config or the CombatVehicle component is missing. The vehicle is
    /// placed 0.39000002 units above the terrain height at the given position. Init runs before the
    /// weapon is attached, and PostInit runs last. Enemy vehicles take their AI group from the
    /// locator name, or OTH without a locator, and their group index from the state.
    /// </summary>
    public CombatVehicle CreateVehicle(StateVehicle stateVehicle, Vector3 position, Quaternion rotation, bool enemyVehicle, UnitType unitType, Transform locator = null)
    {
        ConfigVehicle configVehicle = ConfigData.Inst.GetVehicle(stateVehicle.VehicleID);
        DebugUtils.DevAssert(configVehicle != null, "CreateVehicle: configVehicle null");
        if (configVehicle == null)
        {
            return null;
        }

        position.y = SingletonMono<CombatTerrainRaycast>.Instance.GetHeight(position) + 0.39000002f;

        CombatVehicle vehicle = SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.InstantiateBundledAsset("Assets/" + UIPaths.BUNDLED_PREFAB_VEHICLES + configVehicle.VehPrefabName + ".prefab",
            position,
            Quaternion.Euler(rotation.eulerAngles.get_0y0()),
            SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant,
            AssetBundleManager.AssetType.Normal).GetComponent<CombatVehicle>();
        if (vehicle == null)
        {
            return null;
        }

        GameObject meshGO = null;
        // Explosive drones get no separate model.
        if (unitType != UnitType.ExplosiveDrone)
        {
            meshGO = SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.InstantiateBundledAsset("Assets/" + UIPaths.BUNDLED_VEHICLE_MODELS + configVehicle.MeshName + ".fbx",
                Vector3.zero,
                Quaternion.identity,
                SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant,
                AssetBundleManager.AssetType.Normal);
            DebugUtils.DevAssert(meshGO != null, "missing mesh: " + UIPaths.BUNDLED_VEHICLE_MODELS + configVehicle.MeshName);
            if (meshGO != null)
            {
                // With worldPositionStays false, the model keeps its zero local position and
                // identity rotation, so it sits at the vehicle's origin.
                meshGO.transform.SetParent(vehicle.transform, false);
            }
        }

        vehicle.Enemy = enemyVehicle;
        vehicle.Locator = locator;
        vehicle.Init(stateVehicle, configVehicle, unitType);
        if (enemyVehicle)
        {
            SetAIGroup(vehicle, locator);
            vehicle.AIGroupIdx = stateVehicle.AIGroupIdx;
        }

        string weaponID = stateVehicle.GetEquipedWeapon();
        // A weapon is added only when the state reports a non-empty equipped weapon ID.
        if (!string.IsNullOrEmpty(weaponID))
        {
            ConfigWeapon configWeapon = ConfigData.Inst.GetWeapon(weaponID);
            AddWeaponToVehicle(vehicle, configWeapon);
        }

        if (meshGO != null)
        {
            // The vehicle layer is applied only to the model's subtree.
            Utilities.SetLayerRecursively(meshGO.transform, UIPaths.LayerVehicle);
        }

        vehicle.PostInit();
        return vehicle;
    }

    /// <summary>
    /// The turret mount is the child named UIPaths.ObjectLocationTurret, or else the first child
    /// whose name starts with UIPaths.ObjectRootTurret. The weapon is registered only when both the
    /// turret and the mount exist. The muzzle is looked up under the mount, not under the turret.
    /// </summary>
    protected void AddWeaponToVehicle(CombatVehicle vehicle, ConfigWeapon configWeapon)
    {
        Transform turretLocation = Utilities.FindNamedChildObject(vehicle.transform, UIPaths.ObjectLocationTurret);
        if (turretLocation == null)
        {
            turretLocation = Utilities.FindChildObjectNameStartsWith(vehicle.transform, UIPaths.ObjectRootTurret, false, true);
        }
        DebugUtils.DevAssert(turretLocation != null, "can't find a location_turret");
        vehicle.TurretLocation = turretLocation;

        GameObject turret = SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.InstantiateBundledAsset("Assets/" + UIPaths.BUNDLED_PREFAB_TURRETS + configWeapon.TurretName + ".prefab", Vector3.zero, Quaternion.identity, SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant, AssetBundleManager.AssetType.Normal);
        DebugUtils.DevAssert(turret != null, "turret instantiation failed: " + configWeapon.TurretName);

        if (turret != null && turretLocation != null)
        {
            turret.transform.position = turretLocation.position;
            // Setting parent keeps the world position just assigned, so the turret stays on the
            // mount.
            turret.transform.parent = turretLocation;

            // scale the turrets based on their mesh size

            Vector3 meshCenter;
            // The size magnitude is the diagonal length of the bounds. The factor that
            // MathUtils.LerpTo computes from it is clamped to between 1.2 and 2.0 and multiplies
            // the turret's existing scale.
            Bounds meshBounds = Utilities.CalculateMeshFilterBounds(turret, out meshCenter);
            float meshHeight = meshBounds.size.magnitude;
            turret.transform.localScale *= Mathf.Clamp(MathUtils.LerpTo(2.5f, 5.5f, meshHeight, 2.0f, 1.2f), 1.2f, 2.0f);

            Transform verticalPart = Utilities.FindNamedChildObject(turret.transform, UIPaths.ObjectVerticalPart);

            vehicle.AddWeapon(configWeapon, turret.transform, verticalPart, Utilities.FindNamedChildObject(turretLocation, UIPaths.ObjectTurretMuzzle));
        }
    }

    /// <summary>
    /// Works on copies of both lists but also removes each used locator from the caller's
    /// allLocators, so the member lists shrink as bunkers are placed. One bunker is handled per
    /// pass until bunkers or locators run out, and a bunker without a config is dropped without
    /// using a locator. An enemy bunker needs a locator whose suffix parses to its AIGroup, failing
    /// that the last OTH locator in the list, then locator 0. Friendly bunkers match as in
    /// BuildVehicles.
    /// </summary>
    private void BuildBunkers(List<Transform> allLocators, List<StateVehicle> stateBunkers, bool enemyBunker, bool destroyLocators = false)
    {
        List<Transform> _allLocators = new List<Transform>(allLocators);
        List<StateVehicle> _stateBunkers = new List<StateVehicle>(stateBunkers);

        while (_stateBunkers.Count > 0 && _allLocators.Count > 0)
        {
            ConfigVehicle configVehicle = ConfigData.Inst.GetVehicle(_stateBunkers[0].VehicleID);
            DebugUtils.DevAssert(configVehicle != null, "BuildBunkers: configVehicle null ");
            if (configVehicle != null)
            {
                int specificIdx = -1;
                int neutralIdx = -1;
                if (enemyBunker)
                {
                    // get one with particular group type
                    CAIMain.GroupType groupType = CAIMain.GroupType.OTH;
                    groupType = Utilities.EnumParse<CAIMain.GroupType>(_stateBunkers[0].AIGroup);
                    for (int i = 0; i < _allLocators.Count; ++i)
                    {
                        if (GetAIGroup(_allLocators[i]) == groupType)
                        {
                            specificIdx = i;
                            break;
                        }
                        if (GetAIGroup(_allLocators[i]) == CAIMain.GroupType.OTH)
                        {
                            neutralIdx = i;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < _allLocators.Count; ++i)
                    {
                        VehicleClass vehicleClass = GetFriendlyClass(_allLocators[i]);
                        int friendlyIdx = GetFriendlyIdx(_allLocators[i]);
                        if ((friendlyIdx == -1 && vehicleClass == configVehicle.Class) || // unique
                            (friendlyIdx != -1 && friendlyIdx == _stateBunkers[0].FriendlyIdx)) // equals
                        {
                            specificIdx = i;
                            break;
                        }
                        if (vehicleClass == VehicleClass.None && friendlyIdx == -1 && neutralIdx == -1)
                        {
                            neutralIdx = i;
                        }
                    }
                }
                if (specificIdx == -1)
                {
                    specificIdx = neutralIdx;
                }
                if (specificIdx == -1)
                {
                    specificIdx = 0;
                }
                CreateBunker(_stateBunkers[0], _allLocators[specificIdx].position, _allLocators[specificIdx].rotation, enemyBunker, _allLocators[specificIdx]);
                allLocators.Remove(_allLocators[specificIdx]);
                _allLocators.RemoveAt(specificIdx);
            }
            _stateBunkers.RemoveFirst();
        }

        // Only the unclaimed locators left in the copy are destroyed.
        if (destroyLocators)
        {
            foreach (Transform l in _allLocators)
            {
                Destroy(l.gameObject);
            }
        }
    }

    /// <summary>
    /// Bunkers sit exactly at terrain height, without the vehicle offset. When both the model and a
    /// locator exist, the locator's PathArea is resized to the model and re-parented under it.
    /// Enemy bunkers take their AI group from the locator. Returns null when the config or the
    /// CombatBunker component is missing.
    /// </summary>
    public CombatUnit CreateBunker(StateVehicle stateBunker, Vector3 position, Quaternion rotation, bool enemyBunker, Transform locator = null)
    {
        ConfigVehicle configVehicle = ConfigData.Inst.GetVehicle(stateBunker.VehicleID);
        DebugUtils.DevAssert(configVehicle != null, "bunkers: configVehicle null");
        if (configVehicle != null)
        {
            // find critical height placing
            position.y = SingletonMono<CombatTerrainRaycast>.Instance.GetHeight(position);
            
            CombatBunker bunker = SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.InstantiateBundledAsset("Assets/" + UIPaths.BUNDLED_PREFAB_STRUCTURES + configVehicle.VehPrefabName + ".prefab",
                position,
                Quaternion.Euler(rotation.eulerAngles.get_0y0()),
                SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant,
                AssetBundleManager.AssetType.Normal).GetComponent<CombatBunker>();
            DebugUtils.DevAssert(bunker != null, "bunker null");
            if (bunker == null)
            {
                return null;
            }

            GameObject meshGO = null;
            meshGO = SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.InstantiateBundledAsset("Assets/" + UIPaths.BUNDLED_STRUCTURE_MODELS + configVehicle.MeshName + ".fbx",
                Vector3.zero,
                Quaternion.identity,
                SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant,
                AssetBundleManager.AssetType.Normal);
            DebugUtils.DevAssert(meshGO != null, "missing mesh: " + UIPaths.BUNDLED_STRUCTURE_MODELS + configVehicle.MeshName);
            if (meshGO != null)
            {
                meshGO.transform.SetParent(bunker.transform, false);
            }

            bunker.Enemy = enemyBunker;
            bunker.Locator = locator;
            bunker.Init(configVehicle);

            if (meshGO != null && locator != null)
            {
                ResizePathArea(meshGO, locator.gameObject);
            }

            if (enemyBunker)
            {
                SetAIGroup(bunker, locator);
            }

            string weaponID = stateBunker.GetEquipedWeapon();
            if (!string.IsNullOrEmpty(weaponID))
            {
                ConfigWeapon configWeapon = ConfigData.Inst.GetWeapon(weaponID);
                AddWeaponToBunker(bunker, configWeapon);
            }

            if (meshGO != null)
            {
                Utilities.SetLayerRecursively(meshGO.transform, UIPaths.LayerVehicle);
            }

            bunker.PostInit();
            return bunker;
        }
        return null;
    }

    /// <summary>
    /// Unlike BuildBunkers, locators are not copied: a claimed locator is removed from the caller's
    /// list directly, and a camp without a suitable locator is skipped with no fallback. An enemy
    /// camp needs a locator whose suffix parses to its AIGroup. A friendly camp with FriendlyIdx -1
    /// takes the first locator; otherwise it takes the locator with the same number. Any
    /// ArgumentException during one camp's attempt is logged with its group, that camp is dropped,
    /// and the loop moves on.
    /// </summary>
    private void BuildCamps(List<Transform> allLocators, List<StateVehicle> stateCamps, bool enemyCamp, bool destroyLocators = false)
    {
        List<StateVehicle> _stateCamps = new List<StateVehicle>(stateCamps);

        while (_stateCamps.Count > 0)
        {
            try{
                CAIMain.GroupType groupType = CAIMain.GroupType.OTH;
                if (enemyCamp)
                {
                    groupType = Utilities.EnumParse<CAIMain.GroupType>(_stateCamps[0].AIGroup);
                }

                // search for a location with the same unique ID as the camp
                for (int j = 0; j < allLocators.Count; ++j)
                {
                    bool placeCampHere = false;
                    if (enemyCamp)
                    {
                        if (GetAIGroup(allLocators[j]) == groupType)
                        {
                            placeCampHere = true;
                        }
                    }
                    else
                    {
                        // For a friendly camp with FriendlyIdx 3 and locators "FriendlyCamp_1" and
                        // "FriendlyCamp_3", only the second passes this test.
                        if ((_stateCamps[0].FriendlyIdx == -1) || //no unique ID required or the same ID was found
                             (GetFriendlyIdx(allLocators[j]) == _stateCamps[0].FriendlyIdx))
                        {
                            placeCampHere = true;
                        }
                    }

                    if (placeCampHere)
                    {
                        ConfigVehicle configCamp = ConfigData.Inst.GetVehicle(_stateCamps[0].VehicleID);
                        DebugUtils.DevAssert(configCamp != null, "camps: configVehicle null");
                        if (configCamp != null)
                        {
                            // find critical height placing
                            Vector3 position = allLocators[j].position;
                            position.y = SingletonMono<CombatTerrainRaycast>.Instance.GetHeight(position);

                            // Camps use the locator's rotation unchanged, unlike vehicles and
                            // bunkers.
                            CombatCamp camp = SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.InstantiateBundledAsset("Assets/" + UIPaths.BUNDLED_PREFAB_STRUCTURES + configCamp.VehPrefabName + ".prefab",
                                position,
                                allLocators[j].rotation,
                                SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant,
                                AssetBundleManager.AssetType.Normal).GetComponent<CombatCamp>();
                            DebugUtils.DevAssert(camp != null, "camp null");
                            if (camp != null)
                            {
                                camp.Enemy = enemyCamp;
                                camp.Locator = allLocators[j];
                                camp.Init(configCamp);

                                // The path area is sized to the "bunker_" child, or else the
                                // "vehicle_" child. Without either, the locator keeps its size and
                                // its parent.
                                Transform campBunker = Utilities.FindChildObjectNameStartsWith(camp.transform, "bunker_");
                                if (campBunker == null)
                                {
                                    campBunker = Utilities.FindChildObjectNameStartsWith(camp.transform, "vehicle_");
                                }

                                if (campBunker != null)
                                {
                                    ResizePathArea(campBunker.gameObject, allLocators[j].gameObject);
                                }

                                camp.PostInit();

                                // The break right after RemoveAt(j) means the index shift never
                                // affects the loop.
                                allLocators.RemoveAt(j);
                            }

                            break; // placed a camp -> get out of the for cycle
                        }
                    }
                }
            }
            catch (System.ArgumentException)
            {
                Debug.LogWarning("Unknown group [ " + _stateCamps[0].AIGroup + " ], FIX!");
            }

            _stateCamps.RemoveFirst();
        }

        if (destroyLocators)
        {
            foreach (Transform l in allLocators)
            {
                Destroy(l.gameObject);
            }
        }
    }

    /// <summary>
    /// Works like AddWeaponToVehicle, but without the fallback mount search and with a fixed scale
    /// factor of 1.8.
    /// </summary>
    protected void AddWeaponToBunker(CombatBunker bunker, ConfigWeapon configWeapon)
    {
        Transform turretLocation = Utilities.FindNamedChildObject(bunker.transform, UIPaths.ObjectLocationTurret);
        DebugUtils.DevAssert(turretLocation != null, "can't find a location_turret");
        bunker.TurretLocation = turretLocation;

        GameObject turret = SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.InstantiateBundledAsset("Assets/" + UIPaths.BUNDLED_PREFAB_TURRETS + configWeapon.TurretName + ".prefab", Vector3.zero, Quaternion.identity, SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant, AssetBundleManager.AssetType.Normal);
        DebugUtils.DevAssert(turret != null, "turret instantiation failed: " + configWeapon.TurretName);

        if (turret != null && turretLocation != null)
        {
            turret.transform.position = turretLocation.position;
            turret.transform.parent = turretLocation;

            turret.transform.localScale *= 1.8f;

            Transform verticalPart = Utilities.FindNamedChildObject(turret.transform, UIPaths.ObjectVerticalPart);

            bunker.AddWeapon(configWeapon, turret.transform, verticalPart, Utilities.FindNamedChildObject(turretLocation, UIPaths.ObjectTurretMuzzle));
        }
    }

    protected void SetAIGroup(CombatUnit unit, Transform locator)
    {
        // Without a locator, the unit falls into the OTH group.
        if (locator == null)
        {
            unit.AIGroup = CAIMain.GroupType.OTH;
        }
        else
        {
            unit.AIGroup = GetAIGroup(locator);
        }
    }

    /// <summary>
    /// Takes the group from the text after the first underscore when that text does not start with
    /// a digit. "EnemyBunker_HQ0" gives EnumParse of "HQ0", while "Enemy_3", or a name without an
    /// underscore, gives OTH. Numbered suffixes are left to GetFriendlyIdx.
    /// </summary>
    public CAIMain.GroupType GetAIGroup(Transform locator)
    {
        CAIMain.GroupType groupType = CAIMain.GroupType.OTH; // whatever, uninitialized group
        int idxChar = locator.gameObject.name.IndexOf('_');
        if (idxChar != -1 && !Char.IsDigit(locator.gameObject.name[idxChar + 1]))
        {
            groupType = Utilities.EnumParse<CAIMain.GroupType>(locator.gameObject.name.Substring(idxChar + 1));
        }
        return groupType;
    }

    /// <summary>
    /// Uses the same suffix rule as GetAIGroup but parses the suffix as a VehicleClass:
    /// "Friendly_Hq" parses "Hq", while "Friendly_2" gives None.
    /// </summary>
    public VehicleClass GetFriendlyClass(Transform locator)
    {
        VehicleClass vehicleClass = VehicleClass.None; // unspecified unit (will be determined by similarity when placing)
        int idxChar = locator.gameObject.name.IndexOf('_');
        if (idxChar != -1 && !Char.IsDigit(locator.gameObject.name[idxChar + 1]))
        {
            vehicleClass = Utilities.EnumParse<VehicleClass>(locator.gameObject.name.Substring(idxChar + 1));
        }
        return vehicleClass;
    }

    /// <summary>
    /// Only a suffix starting with a digit is read as an index: "Friendly_4" gives 4 and
    /// "Friendly_Hq" gives -1. "Friendly_4b" starts with a digit but fails TryParse, which writes 0
    /// into idUnique, so it is reset to -1.
    /// </summary>
    public int GetFriendlyIdx(Transform locator)
    {
        int idUnique = -1; // unspecified unique unit (will be determined by similarity when placing)
        int idxChar = locator.gameObject.name.IndexOf('_');
        if (idxChar != -1 && Char.IsDigit(locator.gameObject.name[idxChar + 1]) &&
            !Int32.TryParse(locator.gameObject.name.Substring(idxChar + 1), out idUnique))
        {
            idUnique = -1;
        }
        return idUnique;
    }

    /// <summary>
    /// AIManager is initialised with the enemy flag. CAIMain is only created here; Build later
    /// calls GroupVehicles and PostInit on it.
    /// </summary>
    private void BuildAI(bool enemy)
    {
        GameObject goAIManager = Utilities.InstantiateAsset(UIPaths.COMBAT_PREFABS + UIPaths.PrefabCombatAIManager, Vector3.zero, Quaternion.identity, true);
        m_aiManager = goAIManager.GetComponent<AIManager>();
        DebugUtils.Assert(m_aiManager != null, "can't find AIManager");
        m_aiManager.Init(enemy);

        GameObject goAIMain = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFABS + UIPaths.PrefabCombatAIMain, Vector3.zero, Quaternion.identity);
        m_aiMain = goAIMain.GetComponent<CAIMain>();
        DebugUtils.Assert(m_aiMain != null, "can't find CAIMain");
    }

    protected Vector3 GetCameraStartPosition()
    {
        // for now, centre camera on average position of my units
        Vector3 position = CalculateAveragePosition(SingletonMono<CombatUnitManager>.Instance.FriendlyVehicles);

        return position;
    }

    /// <summary>
    /// Sums the transform positions of the list and divides by its count.
    /// </summary>
    protected Vector3 CalculateAveragePosition(List<CombatVehicle> units)
    {
        Vector3 avgPos = Vector3.zero;
        foreach (CombatUnit unit in units)
        {
            avgPos += unit.transform.position;
        }
        avgPos /= units.Count;
        return avgPos;
    }

    /// <summary>
    /// Sorts in place by the squared distance between x0z of each locator and x0z of the enemy
    /// vehicles' average position, nearest first, and returns the same list. Squared distances give
    /// the same order as true distances without a square root.
    /// </summary>
    protected List<Transform> SortLocators(List<Transform> locators)
    {
        Vector3 enemyPos = CalculateAveragePosition(SingletonMono<CombatUnitManager>.Instance.EnemyVehicles);

        // the first ones will be the nearest LZs
        locators.Sort(delegate (Transform loc1, Transform loc2)
        {
            Vector3 diff = enemyPos.x0z() - loc1.position.x0z();
            float diffSizeSq = diff.sqrMagnitude;
            return diffSizeSq.CompareTo((enemyPos.x0z() - loc2.position.x0z()).sqrMagnitude);

        });

        return locators;

    }

    /// <summary>
    /// The fog object is created at the camera's current x and z, at the map's fogOfWarHeight, or
    /// at 10 when that is zero. Init receives the inverted FOW flag of the setup. This needs
    /// m_combatMapParameters from BuildMap.
    /// </summary>
    protected void BuildFOW(CombatMapSetup mapSetup)
    {
        Vector3 position = SingletonMono<CameraManager>.Instance.gameObject.transform.position;
        position.y = m_combatMapParameters.MapMainParameters.fogOfWarHeight == 0 ? 10 : m_combatMapParameters.MapMainParameters.fogOfWarHeight;
        GameObject goFOW = Utilities.InstantiateAsset(UIPaths.COMBAT_PREFABS + UIPaths.PrefabCombatFOW, position, Quaternion.identity, true);
        CombatFOW fow = goFOW.GetComponent<CombatFOW>();
        DebugUtils.Assert(fow != null, "can't find CombatFOW");
        fow.Init(position.y, !mapSetup.FOW);
        SingletonMono<CombatUnitManager>.Instance.FOW = fow;
    }

    /// <summary>
    /// Width and Height are half the host mesh's bounds sizes in x and z, enlarged by 20%: a model
    /// 10 by 6 units gives 6 and 3.6. The path area keeps its world pose while re-parented, then
    /// moves to x0z of the mesh centre with no local rotation before UpdatePosition.
    /// </summary>
    private void ResizePathArea(GameObject hostGO, GameObject paGO)
    {
        PathArea pa = paGO.GetComponent<PathArea>();
        if (pa != null)
        {
            Vector3 meshCenter = Vector3.zero;
            Bounds meshBounds = Utilities.CalculateMeshFilterBounds(hostGO, out meshCenter);
            pa.Width = meshBounds.size.x / 2.0f * 1.2f;
            pa.Height = meshBounds.size.z / 2.0f * 1.2f;
            // Parent the path area to the bunker to be sure that it is deleted (for wrecking).
            paGO.transform.SetParent(hostGO.transform, true);
            paGO.transform.localPosition = meshCenter.x0z();
            paGO.transform.localRotation = Quaternion.identity;
            pa.UpdatePosition();
        }
    }

    /// <summary>
    /// Buckets the locators by GetIntPos cell, then rebuilds the list by taking the first remaining
    /// locator of each bucket in turn until all buckets are empty. With buckets A = [a1, a2, a3]
    /// and B = [b1] enumerated in that order, the result is a1, b1, a2, a3. Order within a bucket
    /// is kept.
    /// </summary>
    private void SortEnemyLocators(ref List<Transform> locators)
    {
        Dictionary<int, List<Transform>> chunks = new Dictionary<int, List<Transform>>();
        foreach (Transform t in locators)
        {
            int key = GetIntPos(t);
            List<Transform> chunk;
            if (!chunks.TryGetValue(key, out chunk))
            {
                chunk = new List<Transform>();
                chunks[key] = chunk;
            }
            chunk.Add(t);
        }
        locators.Clear();
        bool added;
        do
        {
            added = false;
            foreach(KeyValuePair<int, List<Transform>> kvp in chunks)
            {
                if (kvp.Value.Count > 0)
                {
                    locators.Add(kvp.Value[0]);
                    kvp.Value.RemoveFirst();
                    added = true;
                }
            }
        } while (added);
    }

    /// <summary>
    /// Rounds x and z, halves them with an arithmetic shift to form 2-unit cells, and packs x into
    /// the high 16 bits and the low 16 bits of z into the rest. Example: x 6.2 and z 9.7 round to 6
    /// and 10 and shift to 3 and 5, giving (3 &lt;&lt; 16) | 5 = 196613. An x of 7.4 rounds to 7
    /// and falls in the same cell.
    /// </summary>
    private int GetIntPos(Transform t)
    {
        int posX = (Mathf.RoundToInt(t.transform.position.x) >> 1);
        int posZ = (Mathf.RoundToInt(t.transform.position.z) >> 1);
        return posX << 16 | posZ & 0xffff;
    }

    /// <summary>
    /// Every PathArea of type BreakableObject in PathGrid's quad tree is re-parented, keeping its
    /// world pose, under a new "BreakableObjectPathAreas" object under the map. The rotation and
    /// translation that follow in BuildMap then carry these areas along.
    /// </summary>
    private void PrepareBreakablePAs()
    {
        GameObject folder = new GameObject("BreakableObjectPathAreas");
        if (folder != null)
        {
            folder.transform.SetParent(m_map.transform);
            QuadTreeNode.OnPathArea onPathArea = new QuadTreeNode.OnPathArea(delegate(PathArea area)
                {
                    if (area.Type == PathArea.PathAreaType.BreakableObject)
                    {
                        area.transform.SetParent(folder.transform, true);
                    }
                }
            );

            SingletonMono<PathGrid>.Instance.QaudTree.TraverseAll(onPathArea);
        }
    }

    /// <summary>
    /// Only on iPad Pro: every child of the map drawn with the "Raven/Combat-Map-Edge" shader gets
    /// the m_combatMapEdgeShadows material. If the shader is not found, nothing changes.
    /// </summary>
    private void SetupMapEdge()
    {
        if (SingletonMonoPersistent<GameApplication>.Instance.IsiPadPro)
        {
            Shader combatMapEdgeShader = Shader.Find("Raven/Combat-Map-Edge");
            if (combatMapEdgeShader != null)
            {
                List<Transform> combatMapEdgeTransf = Utilities.FindChildrenWithShader(m_map.transform, combatMapEdgeShader);
                for (int i = 0; i < combatMapEdgeTransf.Count; i++)
                {
                    combatMapEdgeTransf[i].GetComponent<MeshRenderer>().material = m_combatMapEdgeShadows;
                }
            }
        }
    }
}
