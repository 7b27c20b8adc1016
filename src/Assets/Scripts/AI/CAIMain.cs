/*
 * Sets up and runs the AI for one side of a combat. GroupVehicles pairs vehicles with spawn
 * locators by AI group and must run first, because it stores the group commands that PostInit
 * reads for spawn delays. PostInit then builds one CAIGroup per distinct AIGroup and AIGroupIdx
 * pair, hides groups that have a spawn delay, parses the map markers and creates the state
 * machine. On combat start the planning state is pushed, and ProcessAI ticks the machine from then
 * on. The markers, the waypoint grid and the difficulty values are read by the MS states.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The singleton AI manager; controls the other AIGroup objects
// Groups way points and controls some AIGroups as pre-planned groups
public class CAIMain : AIUnit
{
	/// <summary>
	/// A map marker parsed from a child transform's name. Markers with the same type and index
	/// share one MarkerDic list, kept sorted by subIndex.
	/// </summary>
	public class Marker
	{
		public MarkerType type;
		public Vector3 position;
		public int index;
		public int subIndex;
		public string name;
		public CAIDrive user;
		public Transform transform;

		/// <summary>
		/// Builds the MarkerDic key, for example "AP_3" for type AP and index 3. subIndex is not
		/// part of the key.
		/// </summary>
		public string MarkerID() { return type.ToString() + "_" + index; }
		public static string MarkerID(MarkerType type, int index) { return type.ToString() + "_" + index; }
	}

	public enum MarkerType { AP, FP, DL/*efend location*/, DS/*efend spread*/, PL/*patrol location*/, SP/*awn point*/ }
	public enum GroupType { HAR, ATT, DEF, ART, PAT, AGR, OTH, SHR, SAT, SDF, SAG, CU0, CU1, CU2, CA0, CA1, CA2, BK0, BK1, BK2, OB0, OB1, OB2, HQ0 }	// order is important
	
	public const float WP_GRID_SIZE = 25.0f; // smaller => more, bigger => less
	public const float AI_TARGET_REACHED_DISTANCE = 5.0f;
	public const float AI_DELAY_RANDOMNESS = 0.3f; // have some random delay and vary the AI behaviour
	public const float VIAPOINT_DISTANCE = 15.0f; // distance from way point to the way
	public const float BEHIND_DISTANCE = 20.0f; // distance from target point to an AI unit
	
	public List<CAIGroup> Groups { get { return m_groups; } }
	public List<CAIDrive> Drives { get { return m_drives; } set { m_drives = value; } }
	public Dictionary<string, List<Marker>> MarkerDic { get { return m_markerDic; } }
	public SBStateMachine SM { get { return m_sm; } }
	public CombatMapSetup MapSetup { get { return m_mapSetup; } }
	public PointStore WP1s { get { return m_WP1s; } }
	public PointStore WP2s { get { return m_WP2s; } }
	public float AILevel { get { return m_aiLevel; } }
	public float AIMovementFactor { get { return m_aiMovementFactor; } }
	public Dictionary<string, List<string>> AIGroupCommands { get { return m_aiGroupCommands; } }
	public float NextConsumableTime { get { return m_nextConsumableTime; } set { m_nextConsumableTime = value; } }
	
	private List<CAIGroup>										m_groups;
	private List<CAIDrive>										m_drives = new List<CAIDrive>();	// AI unit drives
	private Dictionary<string, List<Marker>>						m_markerDic = new Dictionary<string, List<Marker>>();
	private SBStateMachine										m_sm;
	private CombatMapSetup										m_mapSetup;
	private PointStore											m_WP1s = null; // the way points
	private PointStore											m_WP2s = null; // the second set of way points
	private float													m_aiLevel;
	private float													m_aiMovementFactor;
	private Dictionary<string, List<string>>						m_aiGroupCommands;
	/// <summary>
	/// Stays at float.MaxValue until PostInit sets it to the current time plus the enemy consumable
	/// start delay.
	/// </summary>
	private float													m_nextConsumableTime = float.MaxValue;
	
	// when all units have been setup and the game object is ready
	public void PostInit(AIManager aiManager, AIUnit parent, string name, Transform markers, CombatMapSetup mapSetup)
	{
		// Seeding before anything else ties the sequence of later UnityEngine.Random calls to the
		// map setup's seed.
		UnityEngine.Random.seed = mapSetup.m_aiRandomSeed;

		Init(aiManager, parent, name, null);

		m_mapSetup = mapSetup;
		AIManager = aiManager;
		SetDifficulty(mapSetup);

		m_nextConsumableTime = Time.time + ConfigManager.Instance.ConfigData.Consts.EnemyConsumableStartDelay;

		List<CombatVehicle> useVehicles = aiManager.Enemy ? CombatUnitManager.Instance.EnemyVehicles : CombatUnitManager.Instance.FriendlyVehicles;

		m_groups = new List<CAIGroup>();

		// group units
		List<CombatVehicle> vehicleUnprocessed = new List<CombatVehicle>(useVehicles);
		// Each pass takes the first unprocessed vehicle as a seed and gathers every vehicle with
		// the same AIGroup and AIGroupIdx. For example, [A(HAR,0), B(ART,0), C(HAR,0)] yields the
		// group [A, C] and then the group [B].
		while (vehicleUnprocessed.Count > 0)
		{
			List<CombatVehicle> grouppedVehicles = new List<CombatVehicle>();
			grouppedVehicles.Add(vehicleUnprocessed[0]);
			// The loop walks backwards so that RemoveAt does not shift the indices still to be
			// visited. Index 0 is skipped because it is the seed.
			for (int i = vehicleUnprocessed.Count - 1; i >= 1; --i)
			{
				if (vehicleUnprocessed[i].AIGroup == vehicleUnprocessed[0].AIGroup && vehicleUnprocessed[i].AIGroupIdx == vehicleUnprocessed[0].AIGroupIdx)
				{
					grouppedVehicles.Add(vehicleUnprocessed[i]);
					vehicleUnprocessed.RemoveAt(i);
				}
			}
			// Removes the seed itself; its matches were already removed inside the loop.
			vehicleUnprocessed.RemoveFirst();

			CAIGroup group = AddGroup(grouppedVehicles);
			// m_aiGroupCommands is set only by GroupVehicles, so that call has to come before
			// PostInit. Groups with a positive spawn delay start hidden, and MSMakePlans later
			// queues their Unhide order.
			float spawn = CAIUtils.GetAIGroupSpawnDelay(m_aiGroupCommands, group.GroupType, group.GroupIdx);
			if (spawn > 0.0f)
				group.Hide();
			else
				group.Unhide();

		}
		
		ParseMarkers(markers);
		
		// OnCombatStart pushes states into m_sm, so PostInit has to run before the combat start
		// event fires.
		m_sm = new SBStateMachine();
	}
	
	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable keeps a disabled AI from reacting to combat
	/// start.
	/// </summary>
	protected void OnEnable()
	{
		UICombatEvents.OnCombatStart += OnCombatStart;
	}
	
	protected void OnDisable()
	{
		UICombatEvents.OnCombatStart -= OnCombatStart;
	}
	
	protected void OnCombatStart()
	{
		// The planning state and a wait state, whose delay is scaled by AI level with bounds 0.5
		// and 3 seconds, go onto the machine together.
		m_sm.Push(new MSMakePlans(this));
		m_sm.Push(new CAIWaitState(SM, CAIUtils.GetAggressiveRandomDelay(m_aiLevel, 0.5f, 3.0f)));
	}
	
	protected CAIGroup AddGroup(List<CombatVehicle> vehicles)
	{
		GameObject go = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFABS + UIPaths.PrefabCombatAIGroup, Vector3.zero, Quaternion.identity);
		CAIGroup gp = go.GetComponent<CAIGroup>();

		DebugUtils.Assert(gp != null, "can't find CAIGroup");
		
		// The name, AIGroup and index come from the first vehicle, which every member shares. The
		// last argument is the group's index in m_groups before it is added.
		gp.Init(AIManager, this, "Group " + vehicles[0].AIGroup.ToString(), vehicles, vehicles[0].AIGroup, vehicles[0].AIGroupIdx, m_groups.Count);
		
		m_groups.Add(gp);
		
		return gp;
	}

	/// <summary>
	/// Pairs each vehicle with a spawn locator whose AI group matches the vehicle's AIGroup. The
	/// returned vehicles line up with newLocators, so entry i of one belongs to entry i of the
	/// other. Both input lists are consumed: matched locators are removed, and origVehicles ends up
	/// cleared.
	/// </summary>
	public List<StateVehicle> GroupVehicles(CombatMapSetup mapSetup, List<StateVehicle> origVehicles, List<Transform> origLocators, Dictionary<string, List<string>> aiGroupCommands, out List<Transform> newLocators)
	{
		List<StateVehicle> newVehicles = new List<StateVehicle>();
		newLocators = new List<Transform>();
		m_aiGroupCommands = aiGroupCommands;

		// With no vehicles, every locator is destroyed and the same empty list is returned, while
		// newLocators stays empty.
		if (origVehicles.Count == 0)
		{
			foreach (Transform t in origLocators)
			{
				Destroy(t.gameObject);
			}

			return origVehicles;
		}
		
		List<Transform> orphans = new List<Transform>(origLocators);
		
		List<StateVehicle> faultVehicles = new List<StateVehicle>();
		// The loop stops as soon as locators run out. The first locator whose group matches wins,
		// and a vehicle with a null AIGroup always becomes a fault vehicle.
		while (origVehicles.Count > 0 && origLocators.Count > 0)
		{
			bool issue = false;
			if (origVehicles[0].AIGroup != null)
			{
				CAIMain.GroupType vagt = Utilities.EnumParse<CAIMain.GroupType>(origVehicles[0].AIGroup);

				foreach (Transform t in origLocators)
				{
					if (SingletonMono<CombatBuilder>.Instance.GetAIGroup(t) == vagt)
					{
						newVehicles.Add(origVehicles[0]);
						newLocators.Add(t);
						origLocators.Remove(t);
						issue = true;
						break;
					}
				}
			}
			
			if (!issue)
			{
				Debug.LogWarning("No suitable locator [" + (origVehicles[0].AIGroup != null ? origVehicles[0].AIGroup : "<empty>") + "] for a unit: " + origVehicles[0].VehicleID);
				faultVehicles.Add(origVehicles[0]);
			}
			
			origVehicles.RemoveFirst();
		}
		
		// Vehicles without a matching locator take whatever locators are left, in list order,
		// regardless of group. Fault vehicles beyond that count are not returned.
		while (faultVehicles.Count > 0 && origLocators.Count > 0)
		{
			newVehicles.Add(faultVehicles[0]);
			newLocators.Add(origLocators[0]);
			
			origLocators.RemoveFirst();
			faultVehicles.RemoveFirst();
		}
		
		// Vehicles still listed here were never reached, because every locator had been used up.
		for (int i = 0; i < origVehicles.Count; ++i)
			Debug.LogWarning("Couldn't instantiate a unit: " + origVehicles[i].VehicleID);
		
		origVehicles.Clear();

		// destroy orphan locators
		orphans = origLocators.Except(newLocators).ToList();
		foreach (Transform orph in orphans)
		{
			Destroy(orph.gameObject);
		}

		return newVehicles;
	}
	
	public override void ProcessAI()
	{
		base.ProcessAI();
		
		m_sm.Tick();
	}
	
	/// <summary>
	/// Turns each active child of markers into a Marker. For example, the name "AP3.2" gives type
	/// AP, index 3, subIndex 2 and key "AP_3", while "FP1" gives index 1 and subIndex 0.
	/// </summary>
	protected void ParseMarkers(Transform markers)
	{
		if (markers == null)
			return;
		
		foreach (Transform t in markers)
		{
			if (t.gameObject == null || !t.gameObject.activeInHierarchy)
				continue;
			
			Marker marker = new Marker();
			
			marker.subIndex = marker.index = 0;
			
			int delim = t.name.IndexOf('.');
			int indexEnd = delim != -1 ? delim : t.name.Length;
			
			int tmp;
			// The first two characters are the type and the digits run up to the '.', so names
			// must be at least two characters long. Digits that fail to parse leave the index at
			// 0.
			if (int.TryParse(t.name.Substring(2, indexEnd - 2), out tmp))
				marker.index = tmp;
			if (delim != -1 && int.TryParse(t.name.Substring(delim + 1), out tmp))
				marker.subIndex = tmp;
			
			marker.type = Utilities.EnumParse<MarkerType>(t.name.Substring(0, 2));
			marker.position = t.position;
			marker.name = t.name;
			marker.user = null;
			marker.transform = t;
			
			List<Marker> markerList;
			if (!m_markerDic.TryGetValue(marker.MarkerID(), out markerList))
			{
				markerList = new List<Marker>();
				m_markerDic[marker.MarkerID()] = markerList;
			}
			
			// This keeps the list sorted by subIndex. For a list with subIndexes [0, 2] and a new
			// marker with subIndex 2, the last smaller entry is at index 0, so the new marker is
			// inserted at index 1, ahead of the existing 2.
			markerList.Insert(markerList.FindLastIndex(mk => { return marker.subIndex > mk.subIndex; }) + 1, marker);
		}
	}
	
	public void CreateWPs()
	{
		//	first set of waypoints
		m_WP1s = new PointStore();
		// The offset is half a grid cell of the full map width. For a map width of 1000 that is
		// 1000 / 25 / 2 = 20.
		CreateWPGrid(m_WP1s, CameraManager.Instance.MapWidth / WP_GRID_SIZE / 2.0f);
		
		// the second set of waypoints is the same as the first
		m_WP2s = m_WP1s;
	}
	
	/// <summary>
	/// Lays a square grid of candidate waypoints inside the map, trimmed by 10% on each side, and
	/// inserts the points that lie on terrain and on passable path cells.
	/// </summary>
	private void CreateWPGrid(PointStore wps, float offset)
	{
		float startWidth = CameraManager.Instance.MapStartX;
		float startHeight = CameraManager.Instance.MapStartZ;
		float widthEnd = startWidth + CameraManager.Instance.MapWidth;
		float heightEnd = startHeight + CameraManager.Instance.MapHeight;
		
		float sd = (widthEnd - startWidth) * 0.1f;
		float se = (heightEnd - startHeight) * 0.1f;
		startWidth += sd;
		widthEnd -= sd;
		startHeight += se;
		heightEnd -= se;
		
		// The step divides the trimmed width into WP_GRID_SIZE parts, and rows reuse the same
		// step. For example, with x from 0 to 1000, the trimmed range is 100 to 900, the step is
		// 32, and the columns sit at 120, 152 and so on after the offset.
		float step = (widthEnd - startWidth) / WP_GRID_SIZE;
		for (float height = startHeight; height < heightEnd; height += step)
		{
			for (float width = startWidth; width < widthEnd; width += step)
			{
				Vector3 terrainCell = new Vector3(width + offset, 0.0f, height + offset); // WP1
				// Cells whose terrain cost is float.MinValue are skipped.
				if(SingletonMono<CombatTerrainRaycast>.Instance.GetTerrainCost(terrainCell) != float.MinValue)
				{
					bool forbidden = false;
					
					float cost = SingletonMono<PathGrid>.Instance.GetGridCost(SingletonMono<PathGrid>.Instance.Vector3ToGrid(terrainCell), 5.0f, null, 0, true);
					// A path cost above 100, checked with radius 5, excludes the cell. MSMakePlans
					// relies on this when it moves markers onto these points.
					if (cost > 100.0f)
						forbidden = true;
					
					if (!forbidden)
						wps.Insert(terrainCell);
				}
			}
		}
	}
	
	protected void SetDifficulty(CombatMapSetup mapSetup)
	{
		m_aiLevel = mapSetup.m_aiLevel;
		// For example, an AI level of 75 gives a movement factor of 0.75.
		m_aiMovementFactor = mapSetup.m_aiLevel / 100.0f;
	}
}	// class CAIMain
