using UnityEngine;

public class CombatMain : SingletonMono<CombatMain>
{
	[SerializeField] private BlurControl m_blurControl;

	public BlurControl BlurControl
	{
		get { return m_blurControl; }
	}

	private CombatMapParameters.MainParameters m_mainParameters;

	public CombatMapParameters.MainParameters MainParameters
	{
		get { return m_mainParameters; }
		set { m_mainParameters = value; }
	}

	private string m_clockText;

	private float m_gameTime;
	private float m_gameTimeLimit;
	private float m_gameStatusTime;
	private bool m_timeUp;
	private bool m_levelBuilt;
	private int m_totalEnemy = -1;
	private int m_prevEnemyAlive;
	private System.Collections.Generic.List<GameObject> m_breakableObjects;


	public System.Collections.Generic.List<GameObject> BreakableObjects
	{
		get { return m_breakableObjects; }
	}

	// combat logic
	private bool m_gameReady;

	protected override void Awake()
	{
		base.Awake();
		DebugUtils.Assert(m_blurControl != null, "m_blurControl");

		if (!SingletonMonoPersistent<GameApplication>.Created) {
			Application.LoadLevel(Scenes.AppStart.ToString());
		}
 
		Camera.main.cullingMask = 1 << LayerMask.NameToLayer(UIPaths.LayerUI);
		m_levelBuilt = false;
		GameObject go = GameObject.Find("UI/Panel/HUD/Button_Settings");
		if (go != null)
			go.SetActive(false);
 
 
		m_gameTime = Time.time;
		m_gameTimeLimit = 240f;
		m_gameStatusTime = float.MinValue;
 
 
		m_timeUp = false;
 
		Utilities.ResetState();

#if !UNITY_EDITOR
		if (SingletonMonoPersistent<GameApplication>.Created && SingletonMonoPersistent<GameApplication>.Instance.ServerMode == ServerMode.SpreadSheet) {
			SingletonMono<TutorialManager>.Instance.DisableTutorials();
		}
#endif

		sm_terrainLayerMask = 1 << LayerMask.NameToLayer(UIPaths.LayerTerrain);
		sm_terrainDecorationsLayerMask = 1 << LayerMask.NameToLayer(UIPaths.LayerTerrainDecoration);
		sm_terrainStructuresMask = 1 << LayerMask.NameToLayer(UIPaths.LayerTerrainStructure) | 1 << LayerMask.NameToLayer(UIPaths.LayerTerrainEdge);
		sm_vehicleLayerMask = 1 << LayerMask.NameToLayer(UIPaths.LayerVehicle);
		sm_breakableStructureLayerMask = 1 << LayerMask.NameToLayer(UIPaths.LayerBreakableStructure);
	}

	private void Start()
	{
		UICombatEvents.NotifyLevelWasLoaded();
	}

	// called from builder after everything is instantiated
	public void Init()
	{
		m_breakableObjects = Utilities.FindGameObjectsWithLayer(LayerMask.NameToLayer(UIPaths.LayerBreakableStructure));
		for (int i = m_breakableObjects.Count - 1; i >= 0; --i) {
			if (m_breakableObjects[i].GetComponent<Rigidbody>() == null)
				m_breakableObjects.RemoveAt(i);
		}

		m_nextDistantSoundTime = Random.Range(2f, 4f);
	}

	public void PostBuildInit()
	{
		SingletonMono<CombatUIController>.Instance.ClockUpdate(m_gameTimeLimit);
 
		UICombatEvents.NotifyEnemyDestroyed(0, SingletonMono<CombatUnitManager>.Instance.EnemyUnits.Count);
 
		if (SingletonMonoPersistent<GameApplication>.Instance.ProfileTimeToPlay) {
			SingletonMonoPersistent<GameApplication>.Instance.ProfileTimeToPlay = false;
			AnalyticsHub.LogProfile(AnalyticsHub.ProfileEnum.TimeToPlay, Time.realtimeSinceStartup);
		}
	}

 
	private void OnEnable()
	{
		m_combatEnergy = ConfigManager.Instance.ConfigData.Consts.CombatEnergy;
		UICombatEvents.NotifyEnergyChange();

		UICombatEvents.OnCombatStart += OnCombatStart;
		UICombatEvents.OnEndCombat += OnEndCombat;
		UICombatEvents.OnShowTutorialDone += OnShowTutorialDone;
		UICombatEvents.OnUnitDestroyed += OnUnitDestroyed;
	}
 
	private void OnDisable()
	{
		UICombatEvents.OnCombatStart -= OnCombatStart;
		UICombatEvents.OnEndCombat -= OnEndCombat;
		UICombatEvents.OnShowTutorialDone -= OnShowTutorialDone;
		UICombatEvents.OnUnitDestroyed -= OnUnitDestroyed;

		if (SingletonMono<AndroidHub>.Created) {
			SingletonMono<AndroidHub>.Instance.CombatEnded();
		}
	}
 
 
	private void OnCombatStart()
	{
		m_gameReady = true;
		Invoke("Tutorial", 0.5f);
	}
 
	private bool m_tutorialPushed;
	private bool m_genericTutorialPushed;
	private void Tutorial() {
		m_tutorialPushed = TutorialEvents.NotifyTutorialPush("tc." + SingletonMono<CombatBuilder>.Instance.MapSetup.m_battleID);
		if (m_tutorialPushed) {
			TutorialEvents.NotifyTutorialTrigger("ct.start." + SingletonMono<CombatBuilder>.Instance.MapSetup.m_battleID);
		}
		else {
			m_genericTutorialPushed = TutorialEvents.NotifyTutorialPush("tc.generic_combat");
			if (m_genericTutorialPushed)
				TutorialEvents.NotifyTutorialTrigger("ct.generic.start");
		}
	}
 
	private void OnEndCombat()
	{
		if (m_tutorialPushed) {
			TutorialEvents.NotifyTutorialPop("tc." + SingletonMono<CombatBuilder>.Instance.MapSetup.m_battleID);
			m_tutorialPushed = false;
		}
		if (m_genericTutorialPushed) {
			TutorialEvents.NotifyTutorialPop("tc.generic_combat");
			m_genericTutorialPushed = false;
		}
	}
 
	private void OnShowTutorialDone()
	{

	}
 
	public static TweakableBool sm_infiniteTime = new TweakableBool(name:"Combat.Infinite Time", defaultValue:false, adjustKey:KeyCode.T);
	public static TweakableTrigger sm_tweakableKillAllEnemies = new TweakableTrigger("Combat.Kill All Enemies", KeyCode.K);
	public static TweakableTrigger sm_tweakableLose = new TweakableTrigger("Combat.Lose", KeyCode.O);
	public static TweakableTrigger sm_maxCombatEnergy = new TweakableTrigger("Combat.Give Max Energy", KeyCode.E);
	public static TweakableTrigger sm_terrainLayer = new TweakableTrigger("Render.Show terrain layer");
	public static TweakableTrigger sm_terrainDecorationsLayer = new TweakableTrigger("Render.Show terrain decorations layer");
	public static TweakableTrigger sm_terrainStructures = new TweakableTrigger("Render.Show terrain structures layer");
	public static TweakableTrigger sm_vehicleLayer = new TweakableTrigger("Render.Show vehicle layer");
	public static TweakableTrigger sm_breakableStructureLayer = new TweakableTrigger("Render.Show breakable structure layer");
	public static TweakableTrigger sm_showMapEdge = new TweakableTrigger("Render.Show mapedge");
 
	protected void Update()
	{
		if (sm_tweakableKillAllEnemies.Value) {
			foreach (var v in SingletonMono<CombatUnitManager>.Instance.EnemyUnits) {
				if (v.UnState == CombatUnit.UnitState.Alive)
					v.Kill();
			}
		}
		if (sm_tweakableLose.Value) {
			foreach (var v in SingletonMono<CombatUnitManager>.Instance.FriendlyUnits) {
				if (v.UnState == CombatUnit.UnitState.Alive)
					v.Kill();
			}
		}
		if (sm_maxCombatEnergy.Value) {
			m_combatEnergy = ConfigManager.Instance.ConfigData.Consts.CombatMaxEnergy;
			UICombatEvents.NotifyEnergyChange();
		}
		if (SingletonMonoPersistent<GameApplication>.Instance.DevelopmentBuild() && Camera.main != null) {
			int Culling = Camera.main.cullingMask;
			if (sm_terrainLayer.Value) {
				Culling ^= sm_terrainLayerMask;
			}
			if (sm_terrainDecorationsLayer.Value) {
				Culling ^= sm_terrainDecorationsLayerMask;
			}
			if (sm_terrainStructures.Value) {
				Culling ^= sm_terrainStructuresMask;
			}
			if (sm_vehicleLayer.Value) {
				Culling ^= sm_vehicleLayerMask;
			}
			if (sm_breakableStructureLayer.Value) {
				Culling ^= sm_breakableStructureLayerMask;
			}
			Camera.main.cullingMask = Culling;
			if (sm_showMapEdge.Value) {
				Renderer[] mapedgeL = SingletonMono<CombatBuilder>.Instance.Map.GetComponentsInChildren<Renderer>(true);
				var shaderMapEdge = Shader.Find("Raven/Combat-Map-Edge");
				for (int i = 0; i < mapedgeL.Length; i++) {
					if (mapedgeL[i].sharedMaterial.shader == shaderMapEdge)
						mapedgeL[i].enabled = !mapedgeL[i].enabled;
				}
			}
		}
 
		if (SingletonMono<CombatBuilder>.Instance.MapBuilt) {
			if (!m_levelBuilt) {
				if (SingletonMono<CombatBuilder>.Instance.MapSetup.m_battleType == BattleType.Ambush || SingletonMono<CombatBuilder>.Instance.MapSetup.m_battleType == BattleType.Defence)
					m_gameTimeLimit = ConfigConsts.Inst.DefenceTime;
				else
					m_gameTimeLimit = ConfigConsts.Inst.CombatTime;
 
				SingletonMono<CombatUIController>.Instance.ClockUpdate(m_gameTimeLimit);
 
				Camera.main.cullingMask = -1;
				UICombatEvents.NotifyCombatBuildComplete();
 
				m_levelBuilt = true;
			}
 
			// combat starts after all 3d object is instantiated
			if (m_gameReady) {
				// combat logic flow
				switch (m_combatState) {
				case CombatState.Starting:
					m_gameTime = Time.time;
					m_combatState = CombatState.Ongoing;
					if (SingletonMono<AndroidHub>.Created) {
						SingletonMono<AndroidHub>.Instance.CombatStarted();
					}
					break;
 
				case CombatState.Ongoing:
					UpdateClock();
					break;
 
				case CombatState.Finished:
					break;
				}
 
				if (Time.time - m_gameStatusTime >= 1f && m_combatState == CombatState.Ongoing) {
					m_gameStatusTime = Time.time;
					// game status
					if (!sm_infiniteTime.Value) {
						CheckGameStatus();
					}
				}
			}
		}

		UpdateDistantSounds();
	}
 
	protected void UpdateClock()
	{
		float time = m_gameTimeLimit - (Time.time - m_gameTime);
		if (sm_infiniteTime.Value)
			time = 999f;
		if (time < 0f) {
			time = 0f;
			m_timeUp = true;
		}
		SingletonMono<CombatUIController>.Instance.ClockUpdate(time);

		if (m_timeUp) {
			if (SingletonMono<CombatBuilder>.Instance.MapSetup.m_battleType == BattleType.Ambush || SingletonMono<CombatBuilder>.Instance.MapSetup.m_battleType == BattleType.Defence) {
				// defence only battle
				SingletonMono<CombatMain>.Instance.SetEnemyHQDestroyed();
			}
		}
	}
 
	protected void CheckGameStatus()
	{
		int friendlyUnitAlive = 0, weaponAlive = 0, enemyAlive = 0;
		foreach (var v in SingletonMono<CombatUnitManager>.Instance.FriendlyUnits) {
			if (v.UnState == CombatUnit.UnitState.Alive && v.Type != UnitType.Drone && v.Type != UnitType.ExplosiveDrone && v.ConfigVehicle.Class != VehicleClass.Defence) {
				friendlyUnitAlive++;
				if (v.PrimaryWeapon != null)
					weaponAlive++;
			}
		}
		foreach (var v in SingletonMono<CombatUnitManager>.Instance.EnemyUnits) {
			if (v.UnState == CombatUnit.UnitState.Alive && v.Type != UnitType.Drone && v.Type != UnitType.ExplosiveDrone && v.ConfigVehicle.Class != VehicleClass.Defence)
				enemyAlive++;
		}
 
		if (m_totalEnemy == -1) {
			m_totalEnemy = m_prevEnemyAlive = enemyAlive;
			UICombatEvents.NotifyEnemyDestroyed(m_totalEnemy - enemyAlive, enemyAlive);
		}
		if (m_prevEnemyAlive != enemyAlive) {
			UICombatEvents.NotifyEnemyDestroyed(m_totalEnemy - enemyAlive, enemyAlive);
		}
		m_prevEnemyAlive = enemyAlive;
 
		if (m_timeUp || friendlyUnitAlive == 0 || weaponAlive == 0 || enemyAlive == 0 || m_friendlyHQDestroyed || m_enemyHQDestroyed) {
			m_combatState = CombatState.Finished;
			if (SingletonMono<AndroidHub>.Created) {
				SingletonMono<AndroidHub>.Instance.CombatEnded();
			}
 
			if (weaponAlive == 0)
				friendlyUnitAlive = 0;
 
			var destroyedVehicleUidL = SingletonMono<CombatUnitManager>.Instance.GetDestroyedVehicleUids();
			if (m_friendlyHQDestroyed) {
				destroyedVehicleUidL = SingletonMono<CombatUnitManager>.Instance.GetDestroyedVehicleUids();
				SingletonMono<CombatUnitManager>.Instance.DestroyUnits(SingletonMono<CombatUnitManager>.Instance.FriendlyUnits);
				friendlyUnitAlive = 0;
			}
			if (m_enemyHQDestroyed) {
				SingletonMono<CombatUnitManager>.Instance.DestroyUnits(SingletonMono<CombatUnitManager>.Instance.EnemyUnits);
				enemyAlive = 0;
			}
 
			m_combatResult = new CombatResult() {
				numFriendlyVehicles = friendlyUnitAlive,
				numEnemyVehicles = enemyAlive,
				retreat = false,
				map = SingletonMono<CombatBuilder>.Instance.MapSetup.m_battleID,
				battleType = SingletonMono<CombatBuilder>.Instance.MapSetup.m_battleType,
				duration = (int)(Time.time - m_gameTime),
				bail = false
			};
			m_combatResult.stars = CalculateStars();
 
			GameFinishBattleCommand.DoIt(m_combatResult, destroyedVehicleUidL, SingletonMono<CombatUIController>.Instance.PauseCounter, SingletonMono<CombatInput>.Instance.RouteInPauseModeCounter);
 
			UICombatEvents.NotifyEndCombat();
 
			SingletonMonoPersistent<AudioController>.Instance.FadeAllPlaying(0.95f);
			SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Singles, AudioID.CombatEnd, 0.5f);
 
			Invoke("FinishLevel", 1.5f);
		}
	}
 
	public void FinishLevel()
	{
		int stars = CalculateStars();
		UICombatEvents.NotifyShowCombatResult(stars);
	}
 
	private int CalculateStars()
	{
		int destroyed = SingletonMono<CombatUnitManager>.Instance.FriendlyVehicles.FindAll((CombatVehicle veh) => {return veh.UnState == CombatUnit.UnitState.Killed;} ).Count;
		float totalHealth = 0;
		foreach (var unit in SingletonMono<CombatUnitManager>.Instance.FriendlyVehicles) {
			totalHealth += CombatDriverStats.GetVehicleHealth(unit);
		}
		float totalLoss = totalHealth;
		foreach (var unit in SingletonMono<CombatUnitManager>.Instance.FriendlyVehicles) {
			totalLoss -= unit.Health;	// ignore critical health bonus, because it is the player's decision
		}
		if (m_combatResult.numEnemyVehicles <= 0) {
			return (int)Mathf.Max(1, Mathf.Min(3, 1 + (1f - totalLoss / totalHealth + ConfigManager.Instance.ConfigData.Consts.MinStarBonus) * 2 * (1f - (float)destroyed / (float)SingletonMono<CombatUnitManager>.Instance.FriendlyVehicles.Count)));
		}
		return 0;
	}
 
	public void RetreatLevel()
	{
		m_combatState = CombatState.Finished;
		if (SingletonMono<AndroidHub>.Created) {
			SingletonMono<AndroidHub>.Instance.CombatEnded();
		}
		m_combatResult = new CombatResult() {
				numFriendlyVehicles = 0,
				numEnemyVehicles = 0,
				retreat = true,
				stars = 0,
				map = SingletonMono<CombatBuilder>.Instance.MapSetup.m_battleID,
				battleType = SingletonMono<CombatBuilder>.Instance.MapSetup.m_battleType,
				duration = (int)(Time.time - m_gameTime),
				bail = false,
			};
 
		GameFinishBattleCommand.DoIt(m_combatResult, SingletonMono<CombatUnitManager>.Instance.GetDestroyedVehicleUids(), SingletonMono<CombatUIController>.Instance.PauseCounter, SingletonMono<CombatInput>.Instance.RouteInPauseModeCounter);
 
		UICombatEvents.NotifyEndCombat();

		Invoke("ExitLevel", 0.1f);
	}
 
	public void ExitLevel()
	{
		SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.ForgetStickyAssets();

		GameApplication.LevelToLoad = Scenes.Map;
		bool connect = (SingletonMonoPersistent<GameApplication>.Instance.ServerMode & (ServerMode.Local | ServerMode.SpreadSheet)) != 0;
		if (connect)
			Application.LoadLevel(Scenes.ResetConnection.ToString());
		else
			Application.LoadLevel(Scenes.AppStart.ToString());
		LeanTween.cancelAll(false);
	}
 
 
 
	// combat battle logic 
	private CombatState m_combatState; 	// combat logic state
	private CombatResult m_combatResult;
 
	public CombatState State
	{ get { return m_combatState; } }
 
	private int m_combatEnergy;
	public int CombatEnergy
	{
		get {return m_combatEnergy; }
		set {m_combatEnergy = value; }
	}
 
	private bool m_friendlyHQDestroyed = false;
	private bool m_enemyHQDestroyed = false;
 
	private void OnUnitDestroyed(CombatUnit unit)
	{
		// if HQ destroyed, force combat to end
		if (unit.ConfigVehicle.Class == VehicleClass.Hq) {
			if (unit.Enemy)
				m_enemyHQDestroyed = true;
			else
				m_friendlyHQDestroyed = true;
 
			CheckGameStatus();
		}
	}
 
	// Attackers win HQ destroy defenders battle only
	public void SetEnemyHQDestroyed()
	{
		if (m_combatState == CombatState.Ongoing) {
			m_enemyHQDestroyed = true;
			CheckGameStatus();
		}
	}

	private static int sm_terrainLayerMask;
	private static int sm_terrainDecorationsLayerMask;
	private static int sm_terrainStructuresMask;
	private static int sm_vehicleLayerMask;
	private static int sm_breakableStructureLayerMask;

	public enum CombatState
	{
		Starting,
		Ongoing,
		Finished
	}

	public struct CombatResult
	{
		public int numFriendlyVehicles;
		public int numEnemyVehicles;
		public bool retreat;
		public int stars;
		public string map;
		public BattleType battleType;
		public bool ambush;
		public int duration;
		public bool bail;
	}

	private float m_nextDistantSoundTime = float.MaxValue;

	public void UpdateDistantSounds()
	{
		if (Time.unscaledTime > m_nextDistantSoundTime && SingletonMono<CombatMain>.Instance.State != CombatState.Finished) {
			if (Random.Range(0, 2) == 0) {
				int sound = Random.Range(0, 4);
				SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Background, AudioID.DistantBattle_1 + sound, 0.2f);
			}
			m_nextDistantSoundTime = Time.unscaledTime + Random.Range(3f, 7f);
		}
	}
}
