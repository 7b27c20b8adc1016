/*
 * Drives the world-map HUD. It loads layout prefabs when first needed, watches the player's level,
 * missions, messages, fame and convoy health, and opens popups through UIShowHide when they are
 * due. Each Update runs at most one of three branches: level-up first, then a pending zone, and
 * only otherwise the periodic checks. Upgrade counts for vehicles, weapons and abilities build up
 * in _wip fields, one base vehicle per step. When a pass ends they are copied to the _ready fields
 * that the public properties return. Inventory events, enabling and finished recipes restart that
 * pass, and a repeating invoke polls total convoy health.
 */
using Boomlagoon.JSON;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIMap : SingletonMono<UIMap>
{
		[SerializeField]
		private GameObject m_hud;

		[SerializeField, Header("Location of the instantiated popups")]
		private GameObject m_layoutsHelper;

		/// <summary>
		/// An entry may hold several layout names separated by commas. InitLayoutStuff splits them
		/// without trimming, and entry i pairs with m_layoutPrefabs[i]; Awake asserts that both
		/// arrays have the same length.
		/// </summary>
		[SerializeField, Header("Comma-separated layout names")]
		private string[] m_layouts;

		[SerializeField, Header("Layout prefabs")]
		private GameObject[] m_layoutPrefabs;

		/// <summary>
		/// Captured in Awake so that EnableMapRender and OnDisable can restore it after it has been
		/// set to 0.
		/// </summary>
		private int m_originalCullingMask;

		private Camera m_mainCamera;

		/// <summary>
		/// Upgrade counters come in pairs: _wip is incremented by CheckVehicleUpgrade during a
		/// pass, and _ready holds the last finished pass, copied in CopyWIPToReady.
		/// </summary>
		private int m_vehicleUpgrades_wip;

		private int m_vehicleUpgrades_ready;

		private int m_vehicleUpgradesMR_wip;

		private int m_vehicleUpgradesMR_ready;

		private int m_activeVehicleUpgrades_wip;

		private int m_activeVehicleUpgrades_ready;

		private int m_activeVehicleUpgradesMR_wip;

		private int m_activeVehicleUpgradesMR_ready;

		/// <summary>
		/// Per-class counts indexed by the VehicleClass value cast to int, sized to the number of
		/// names in that enum.
		/// </summary>
		private int[] m_vehicleClassUpgrades_wip;

		private int[] m_vehicleClassUpgrades_ready;

		private int[] m_vehicleClassUpgradesMR_wip;

		private int[] m_vehicleClassUpgradesMR_ready;

		private int m_weaponUpgrades_wip;

		private int m_weaponUpgrades_ready;

		private int m_weaponUpgradesMR_wip;

		private int m_weaponUpgradesMR_ready;

		private int m_abilityUpgrades_wip;

		private int m_abilityUpgrades_ready;

		private int m_abilityUpgradesMR_wip;

		private int m_abilityUpgradesMR_ready;

		/// <summary>
		/// Incremented when each pass completes, so callers can tell that the _ready values have
		/// been refreshed.
		/// </summary>
		private int m_checkVehiclesCount;

		/// <summary>
		/// Configs with a valid size whose ID ends in ".1"; filled on first use in
		/// CheckVehiclesWeaponsAbilities and kept afterwards.
		/// </summary>
		private List<ConfigVehicle> m_baseVehicles;

		private bool m_checkVehicles;

		/// <summary>
		/// Index into m_baseVehicles of the next vehicle to check; reaching Count ends the pass.
		/// </summary>
		private int m_checkVehiclesPhase;

		/// <summary>
		/// Starting at the lowest float makes the first time comparison in Update pass.
		/// </summary>
		private float m_lastVehiclesCheckTime = -3.40282347E+38f;

		private float m_lastNewStuffCheckTime = -3.40282347E+38f;

		/// <summary>
		/// Starts at -1 so that the first frame with a connected AndroidGPHub reports the current
		/// fame.
		/// </summary>
		private int m_previousFame = -1;

		private string m_newZone;

		private string[][] m_splitLayouts;

		private GameObject[] m_instantiatedLayoutPrefabs;

		private List<UICollectPopup.CollectableItem> m_collectables = new List<UICollectPopup.CollectableItem>();

		/// <summary>
		/// Set by NotifyUpdateInvetoryAfterPause and cleared by the next Update, which raises the
		/// inventory event from the main loop.
		/// </summary>
		private bool m_notifyUpdateInvetoryAfterPause;

		private const int ShowTaskCompleteAfterLevel = 4;

		private const int ShowMissionRewardAfterLevel = 1;

		public GameObject HUD
		{
			get
			{
				return this.m_hud;
			}
		}

		public GameObject LayoutsHelper
		{
			get
			{
				return this.m_layoutsHelper;
			}
		}

		public string[] Layouts
		{
			get
			{
				return this.m_layouts;
			}
		}

		public GameObject[] LayoutPrefabs
		{
			get
			{
				return this.m_layoutPrefabs;
			}
		}

		public bool HackIsShowingPopUp
		{
			get;
			private set;
		}

		/// <summary>
		/// The public upgrade properties return only _ready values, so readers see the last
		/// complete pass rather than a partial count.
		/// </summary>
		public int VehicleUpgrades
		{
			get
			{
				return this.m_vehicleUpgrades_ready;
			}
		}

		public int VehicleUpgradesMR
		{
			get
			{
				return this.m_vehicleUpgradesMR_ready;
			}
		}

		public int ActiveVehicleUpgrades
		{
			get
			{
				return this.m_activeVehicleUpgrades_ready;
			}
		}

		public int ActiveVehicleUpgradesMR
		{
			get
			{
				return this.m_activeVehicleUpgradesMR_ready;
			}
		}

		public int[] VehicleClassUpgrades
		{
			get
			{
				return this.m_vehicleClassUpgrades_ready;
			}
		}

		public int[] VehicleClassUpgradesMR
		{
			get
			{
				return this.m_vehicleClassUpgradesMR_ready;
			}
		}

		public int WeaponUpgrades
		{
			get
			{
				return this.m_weaponUpgrades_ready;
			}
		}

		public int WeaponUpgradesMR
		{
			get
			{
				return this.m_weaponUpgradesMR_ready;
			}
		}

		public int AbilityUpgrades
		{
			get
			{
				return this.m_abilityUpgrades_ready;
			}
		}

		public int AbilityUpgradesMR
		{
			get
			{
				return this.m_abilityUpgradesMR_ready;
			}
		}

		public int CheckVehiclesCount
		{
			get
			{
				return this.m_checkVehiclesCount;
			}
		}

		private int m_missionNotifications;

		public int MissionNotifications
		{
			get
			{
				return this.m_missionNotifications;
			}
		}

		private int m_prevPlayerLevel;

		public List<UICollectPopup.CollectableItem> Collectables
		{
			get
			{
				return this.m_collectables;
			}
		}

		public bool HasCollectables
		{
			get
			{
				return this.m_collectables.Count > 0;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			DebugUtils.Assert(this.m_hud != null, "m_hud");
			DebugUtils.Assert(this.m_layoutsHelper != null, "m_layoutsHelper");
			DebugUtils.Assert(this.m_layouts.Length == this.m_layoutPrefabs.Length, "Layouts and Prefabs");
			for (int i = 0; i < this.m_layoutPrefabs.Length; i++)
			{
				DebugUtils.Assert(!string.IsNullOrEmpty(this.m_layouts[i]), "m_layouts");
				DebugUtils.Assert(this.m_layoutPrefabs[i] != null, "m_layoutPrefabs");
			}
			this.HackIsShowingPopUp = false;
			// The camera and its mask are cached before any popup can zero the mask.
			this.m_mainCamera = SingletonMono<CameraManager>.Instance.TargetCamera;
			this.m_originalCullingMask = this.m_mainCamera.cullingMask;
			// Reset followed by copy publishes zeroed counts until the first pass completes.
			this.ResetCheckVehicles();
			this.CopyWIPToReady();
			this.m_checkVehicles = true;
			// On an iPad Pro that is not reported as NVIDIA Shield, the canvas reference
			// resolution is multiplied by a configured factor.
			if (SingletonMonoPersistent<GameApplication>.Created && SingletonMonoPersistent<GameApplication>.Instance.IsiPadPro && !SingletonMonoPersistent<GameApplication>.Instance.IsNVIDIAShield)
			{
				CanvasScaler component = base.GetComponent<CanvasScaler>();
				if (component != null)
				{
					component.referenceResolution = component.referenceResolution * ConfigConsts.Inst.IPadProUIScaleFactor;
				}
			}
		}

		protected void OnEnable()
		{
			UIMapEvents.OnUpdateInventory += new UIMapEvents.UpdateInventoryDelegate(this.OnUpdateInventory);
			// Recording the level and health now means later changes are measured from this moment
			// rather than reported at once.
			this.m_prevPlayerLevel = StateData.Inst.Level;
			this.m_prevTotalVehiclesHealth = this.TotalVehiclesHealth();
			// Cancelling first keeps a single health poll across repeated enables: the first poll
			// runs after 1 s, then every 1.234 s.
			base.CancelInvoke("CheckVehicleHealths");
			base.InvokeRepeating("CheckVehicleHealths", 1f, 1.234f);
			this.StartVehiclesCheck();
			if (SingletonMono<AndroidHub>.Created)
			{
				SingletonMono<AndroidHub>.Instance.InitAndroidDragTreshold();
			}
		}

		protected void OnDisable()
		{
			UIMapEvents.OnUpdateInventory -= new UIMapEvents.UpdateInventoryDelegate(this.OnUpdateInventory);
			if (this.m_mainCamera != null)
			{
				// Restoring the mask stops the camera from being left rendering nothing if the map
				// closes while a full-screen UI had hidden it.
				this.m_mainCamera.cullingMask = this.m_originalCullingMask;
			}
			base.CancelInvoke("CheckVehicleHealths");
		}

		public void OnUpdateInventory()
		{
			this.StartVehiclesCheck();
		}

		protected void Update()
		{
			if (UIShowHide.CurrentLayout == "map")
			{
				this.RefreshLayout(StateConvoy.Inst.CurrentNode);
			}
			if (this.m_notifyUpdateInvetoryAfterPause)
			{
				UIMapEvents.NotifyUpdateInventory();
				this.m_notifyUpdateInvetoryAfterPause = false;
			}
			// m_prevPlayerLevel only advances once the popup can be shown: the map or camp layout
			// is current, and AndroidGPHub is created and not connecting. Until then CheckDrivers
			// runs every frame and the other branches wait.
			if (this.m_prevPlayerLevel != StateData.Inst.Level)
			{
				this.CheckDrivers();
				if ((UIShowHide.CurrentLayout == "map" || UIShowHide.CurrentLayout == "camp") && SingletonMono<AndroidGPHub>.Created && !SingletonMono<AndroidGPHub>.Instance.IsConnecting())
				{
					UIMapEvents.NotifyUpdateUI();
					this.m_prevPlayerLevel = StateData.Inst.Level;
					UIShowHide.AuxChangeLayout("levelupPopUp", true);
					this.StartVehiclesCheck();
				}
			}
			else if (this.m_newZone != null)
			{
				// A pending zone is queued on the collect popup only when no level-up, collect or
				// player-name screen is up, and it is cleared once queued.
				if (UIShowHide.CurrentLayout != "levelupPopUp" && UIShowHide.CurrentLayout != "collectPopUp" && UIShowHide.CurrentLayout != "playerName")
				{
					SingletonMonoUI<UICollectPopup>.Instance.AddCollectableItem(this.m_newZone, UICollectPopup.CollectableItemType.Zone, true);
					UIShowHide.AuxChangeLayout("collectPopUp", true);
					this.m_newZone = null;
				}
			}
			else if (!GameCommandQueue.Instance.AnyCommandIsWaitingForState() && UIShowHide.CurrentLayout != "collectPopUp" && UIShowHide.CurrentLayout != "playerName")
			{
				// Runs only when no command waits for state. A finished first recipe forces a full
				// scan this frame; otherwise one base vehicle is checked at most every 0.1 s.
				// Example: 10 base vehicles take at least about 1 s per pass.
				bool performInstantVehicleUpdate = false;
				List<StateRecipe> recipes = StateCrafting.Inst.Recipes;
				if (recipes.Count > 0)
				{
					StateRecipe stateRecipe = recipes[0];
					if (stateRecipe != null && stateRecipe.TrueFinishedIn <= 0)
					{
						performInstantVehicleUpdate = true;
					}
				}
				if (performInstantVehicleUpdate || (this.m_checkVehicles && Time.time - this.m_lastVehiclesCheckTime > 0.1f))
				{
					this.CheckVehiclesWeaponsAbilities(performInstantVehicleUpdate);
					this.m_lastVehiclesCheckTime = Time.time;
				}
				// Mission counts and tutorial triggers refresh at most once a second.
				if (Time.time - this.m_lastNewStuffCheckTime > 1f)
				{
					this.CheckForNewStuff();
					this.m_lastNewStuffCheckTime = Time.time;
				}
				// Opens the collect popup whenever this list has items and a map, camp, workshop
				// or garage screen is current.
				if (this.HasCollectables && (UIShowHide.CurrentLayout == "map" || UIShowHide.CurrentLayout == "camp" || UIShowHide.CurrentLayout == "workshop" || UIShowHide.CurrentLayout == "garage" || UIShowHide.CurrentLayout == "garageWeapon" || UIShowHide.CurrentLayout == "garageAbility"))
				{
					UIShowHide.AuxChangeLayout("collectPopUp", true);
				}
			}
			if (UIShowHide.CurrentLayout == "map")
			{
				this.UpdateOffScreenIndicator();
			}
			else if (this.m_ofsIndicator != null)
			{
				this.m_ofsIndicator.SetActiveIfNotActive(false);
			}
			// Escape on the map quits the application.
			if (UIShowHide.CurrentLayout == "map" && Input.GetKeyDown(KeyCode.Escape))
			{
				Application.Quit();
			}
			// Fame is reported only when it changes and the hub is connected.
			if (this.m_previousFame != StateData.Inst.Fame && SingletonMono<AndroidGPHub>.Created && SingletonMono<AndroidGPHub>.Instance.IsConnected())
			{
				SingletonMono<AndroidGPHub>.Instance.ReportFame(StateData.Inst.Fame);
				this.m_previousFame = StateData.Inst.Fame;
			}
		}

		private void UpdateOffScreenIndicator()
		{
			Rect rect = new Rect(0f, 0f, 1f, 1f);
			Vector2 to = new Vector3(0.5f, 0.5f);
			if (!SingletonMono<MapConvoy>.Created)
			{
				return;
			}
			Vector3 vector = Camera.main.WorldToViewportPoint(SingletonMono<MapConvoy>.Instance.gameObject.transform.position);
			// Viewport coordinates run from 0 to 1 across the screen, so the convoy is off screen
			// when it falls outside this rect. The indicator is created lazily under the HUD at
			// double scale.
			if (!rect.Contains(vector))
			{
				if (this.m_ofsIndicator == null)
				{
					this.m_ofsIndicator = Utilities.InstantiateUIAsset(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatFriendlyIndicator, this.m_hud.transform, true);
					this.m_ofsIndicator.transform.localScale *= 2f;
				}
				// A non-positive z means the convoy is behind the camera, and then the arrow is
				// hidden.
				this.m_ofsIndicator.SetActiveIfNotActive(vector.z > 0f);
				// The point where the ray from the viewport centre toward the convoy crosses the
				// edge of the 0..1 rect.
				Vector2 from = rect.IntersectionWithRayFromCenter(vector.xy0());
				RectTransform rectTransform = (RectTransform)this.m_ofsIndicator.transform;
				RectTransform component = this.m_hud.GetComponent<RectTransform>();
				if (component != null)
				{
					Vector2 vector2;
					// Maps the 0..1 edge point into HUD local coordinates. Example: edge (1, 0.5)
					// on a HUD 1920 wide with a centred pivot gives x = 1920 + (-960) = 960, the
					// right edge. The rotation turns the arrow along the direction from centre to
					// edge.
					vector2.x = from.x * component.rect.width + component.rect.x;
					vector2.y = from.y * component.rect.height + component.rect.y;
					rectTransform.anchoredPosition = vector2;
					rectTransform.rotation = Quaternion.Euler(0f, 0f, -Utilities.GetAngleFromPointXY(to, from));
				}
			}
			else if (this.m_ofsIndicator != null)
			{
				this.m_ofsIndicator.SetActiveIfNotActive(false);
			}
		}

		private void RefreshLayout(string node)
		{
			// Handles only the first completed mission in each call. It clears the remembered task
			// mission; from level 2 up it opens the reward popup, and at level 1 it collects the
			// reward directly.
			foreach (StateMission stateMission in StateManager.Instance.StateData.Missions)
			{
				if (stateMission.IsCompleted)
				{
					StateManager.Instance.Memento.TaskCompletedForMission = null;
					if (StateData.Inst.Level > 1)
					{
						UIShowHide.AuxChangeLayout("missionRewardPopUp", true);
						break;
					}
					GameCollectMissionRewardCommand.DoIt(stateMission.UID);
					break;
				}
			}
			// Above level 4, the popup opens only if the remembered UID still names an existing
			// mission. Because the loop above cleared it when a mission was complete, both popups
			// are never requested in the same call.
			if (StateData.Inst.Level > 4 && !string.IsNullOrEmpty(StateManager.Instance.Memento.TaskCompletedForMission) && StateData.Inst.Missions.Find((StateMission m) => m.UID == StateManager.Instance.Memento.TaskCompletedForMission) != null)
			{
				UIShowHide.AuxChangeLayout("taskCompletedPopUp", true);
			}
			this.MarkMessages();
		}

		public void ShowingUIScreen(bool showing)
		{
			// Blur is switched off when a screen shows, but it is not switched back on here.
			if (showing)
			{
				BlurControl component = this.m_mainCamera.GetComponent<BlurControl>();
				if (component != null)
				{
					component.EnableBlur(false);
				}
			}
			this.EnableMapRender(!showing);
			this.HackIsShowingPopUp = showing;
		}

		private bool HasItemReqs(string itemReqs)
		{
			if (itemReqs == null)
			{
				return false;
			}
			string[] array = itemReqs.Split(new char[]
			{
				','
			});
			for (int i = 0; i < array.Length; i++)
			{
				string text = array[i];
				string[] array2 = text.Split(new char[]
				{
					'='
				});
				if (array2.Length < 2)
				{
					DebugUtils.DevAssert(false, "requirements doesn't parse");
					return true;
				}
				if (StateInventory.Inst.GetAmount(array2[0]) >= int.Parse(array2[1]))
				{
					return false;
				}
			}
			return true;
		}

		public void ClickSound()
		{
			SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.UI, AudioID.Click, 0.5f);
		}

		public void ClickInvalidSound()
		{
			SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.UI, AudioID.ClickInvalid, 1f);
		}

		public void EnableMapRender(bool enable)
		{
			// Hiding sets the culling mask to 0 and clears to a solid colour, so no world objects
			// draw behind the UI. Showing restores the cached mask and depth-only clearing, and
			// the FOW object follows the same flag.
			SingletonMono<MapNodeManager>.Instance.FOW.gameObject.SetActive(enable);
			if (enable)
			{
				this.m_mainCamera.cullingMask = this.m_originalCullingMask;
				this.m_mainCamera.clearFlags = CameraClearFlags.Depth;
				return;
			}
			this.m_mainCamera.cullingMask = 0;
			this.m_mainCamera.clearFlags = CameraClearFlags.Color;
		}

		private void MarkMessages()
		{
			if (UIShowHide.CurrentLayout == "map" && SingletonMono<MapMain>.Instance.Initialized)
			{
				List<string> list = new List<string>();
				// Walks messages newest first, collecting UIDs until the first "newLevel" message.
				// That message is included only if its data, with escaped quotes made plain,
				// parses to JSON with a "newLevel" key; older messages stay unseen. Example:
				// entries [a, L, b, c] with a valid L yield c, b, L.
				for (int i = StateManager.Instance.Messages.Entries.Count - 1; i >= 0; i--)
				{
					StateMessage stateMessage = StateManager.Instance.Messages.Entries[i];
					if (stateMessage.Type.Equals("newLevel"))
					{
						JSONObject jSONObject = JSONObject.Parse(stateMessage.Data.Replace("\\\"", "\""));
						if (jSONObject != null && jSONObject.ContainsKey("newLevel"))
						{
							list.Add(stateMessage.UID);
						}
						break;
					}
					list.Add(stateMessage.UID);
				}
				if (list.Count > 0)
				{
					GameMarkMessagesSeen.DoIt(list);
				}
			}
		}

		private void ResetCheckVehicles()
		{
			// New arrays are allocated instead of clearing the old ones, so the _ready arrays
			// published by CopyWIPToReady keep the finished values.
			this.m_vehicleClassUpgrades_wip = new int[Enum.GetNames(typeof(VehicleClass)).Length];
			this.m_vehicleClassUpgradesMR_wip = new int[Enum.GetNames(typeof(VehicleClass)).Length];
			for (int i = 0; i < this.m_vehicleClassUpgrades_wip.Length; i++)
			{
				this.m_vehicleClassUpgrades_wip[i] = 0;
				this.m_vehicleClassUpgradesMR_wip[i] = 0;
			}
			this.m_vehicleUpgrades_wip = 0;
			this.m_activeVehicleUpgrades_wip = 0;
			this.m_weaponUpgrades_wip = 0;
			this.m_abilityUpgrades_wip = 0;
			this.m_vehicleUpgradesMR_wip = 0;
			this.m_activeVehicleUpgradesMR_wip = 0;
			this.m_weaponUpgradesMR_wip = 0;
			this.m_abilityUpgradesMR_wip = 0;
		}

		private void CopyWIPToReady()
		{
			// Arrays are shared by reference, so ResetCheckVehicles must follow, as it does at the
			// end of a pass, before any further increments.
			this.m_vehicleClassUpgrades_ready = this.m_vehicleClassUpgrades_wip;
			this.m_vehicleUpgrades_ready = this.m_vehicleUpgrades_wip;
			this.m_activeVehicleUpgrades_ready = this.m_activeVehicleUpgrades_wip;
			this.m_weaponUpgrades_ready = this.m_weaponUpgrades_wip;
			this.m_abilityUpgrades_ready = this.m_abilityUpgrades_wip;
			this.m_vehicleClassUpgradesMR_ready = this.m_vehicleClassUpgradesMR_wip;
			this.m_vehicleUpgradesMR_ready = this.m_vehicleUpgradesMR_wip;
			this.m_activeVehicleUpgradesMR_ready = this.m_activeVehicleUpgradesMR_wip;
			this.m_weaponUpgradesMR_ready = this.m_weaponUpgradesMR_wip;
			this.m_abilityUpgradesMR_ready = this.m_abilityUpgradesMR_wip;
		}

		private void StartVehiclesCheck()
		{
			// Restarts the pass from the first base vehicle with zeroed _wip counts, while _ready
			// stays unchanged. Setting the time delays the first step by 0.1 s.
			this.m_checkVehicles = true;
			this.m_checkVehiclesPhase = 0;
			this.m_lastVehiclesCheckTime = Time.time;
			this.ResetCheckVehicles();
		}

		private void CheckVehiclesWeaponsAbilities(bool checkAllVehicles)
		{
			if (this.m_baseVehicles == null)
			{
				this.m_baseVehicles = ConfigData.Inst.Vehicles.FindAll((ConfigVehicle cv) => cv.Size != UnitSize.Invalid && cv.ID.EndsWith(".1"));
			}
			if (checkAllVehicles)
			{
				this.StartVehiclesCheck();
			}
			// With checkAllVehicles the whole list is checked now; otherwise one vehicle is
			// checked per call. An empty list completes at once.
			do
			{
				if (this.m_checkVehiclesPhase < this.m_baseVehicles.Count)
				{
					ConfigVehicle configVehicle = this.m_baseVehicles[this.m_checkVehiclesPhase];
					this.CheckVehicleUpgrade(ConfigItem.ParseBaseID(configVehicle.ID));
					this.m_checkVehiclesPhase++;
				}
			}
			while (checkAllVehicles && this.m_checkVehiclesPhase < this.m_baseVehicles.Count);
			// When the pass ends, results are published, counts reset and scanning stops until
			// StartVehiclesCheck runs again. Any vehicle upgrade tries the build tutorials, and
			// the third one only after the second-vehicle tracker has completed.
			if (this.m_checkVehiclesPhase >= this.m_baseVehicles.Count)
			{
				this.CopyWIPToReady();
				this.ResetCheckVehicles();
				this.m_checkVehiclesCount++;
				this.m_checkVehicles = false;
				if (this.m_vehicleUpgrades_ready > 0)
				{
					TutorialEvents.NotifyTutorialTryTrigger("mt.build_second_vehicle");
					if (SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.tracker.second_vehicle_built"))
					{
						TutorialEvents.NotifyTutorialTryTrigger("mt.build_third_vehicle");
					}
				}
			}
		}

		private void CheckVehicleUpgrade(string baseID)
		{
			if (string.IsNullOrEmpty(baseID))
			{
				return;
			}
			string configId;
			string currentConfigId;
			string vehicleItemUID;
			string driverItemUID;
			ConfigItem.ItemState itemState = ConfigItem.GetItemState(baseID, out configId, out currentConfigId, out vehicleItemUID, out driverItemUID);
			// When configId comes back empty, currentConfigId is used for the config and garage
			// lookups.
			if (string.IsNullOrEmpty(configId))
			{
				configId = currentConfigId;
			}
			DebugUtils.Assert(configId != null, "can't find current or new config for: " + baseID);
			ConfigVehicle vehicle = ConfigData.Inst.GetVehicle(configId);
			StateVehicle stateVehicle = StateGarage.Inst.FindByID(configId);
			string text = null;
			if (stateVehicle != null)
			{
				text = stateVehicle.ID;
			}
			// For an owned vehicle, an available weapon or ability adds one to its counter and to
			// the vehicle's class. The out flag feeds the MR counters the same way, so one vehicle
			// can count in both, and any pending weapon or ability is queued on the collect popup.
			if (stateVehicle != null)
			{
				bool flag;
				if (stateVehicle.NewWeaponAvailable(out flag))
				{
					this.m_weaponUpgrades_wip++;
					if (vehicle != null)
					{
						this.m_vehicleClassUpgrades_wip[(int)vehicle.Class] += 1;
					}
				}
				if (flag)
				{
					this.m_weaponUpgradesMR_wip++;
					if (vehicle != null)
					{
						this.m_vehicleClassUpgradesMR_wip[(int)vehicle.Class] += 1;
					}
				}
			}
			if (stateVehicle != null)
			{
				string weapon = stateVehicle.WeaponCollectable();
				if (!string.IsNullOrEmpty(weapon))
				{
					SingletonMonoUI<UICollectPopup>.Instance.AddCollectableItem(weapon, UICollectPopup.CollectableItemType.Weapon, true);
				}
			}
			if (stateVehicle != null)
			{
				bool flag;
				if (stateVehicle.NewAbilityAvailable(out flag))
				{
					this.m_abilityUpgrades_wip++;
					if (vehicle != null)
					{
						this.m_vehicleClassUpgrades_wip[(int)vehicle.Class] += 1;
					}
				}
				if (flag)
				{
					this.m_abilityUpgradesMR_wip++;
					if (vehicle != null)
					{
						this.m_vehicleClassUpgradesMR_wip[(int)vehicle.Class] += 1;
					}
				}
			}
			if (stateVehicle != null)
			{
				string ability = stateVehicle.AbilityCollectable();
				if (!string.IsNullOrEmpty(ability))
				{
					SingletonMonoUI<UICollectPopup>.Instance.AddCollectableItem(ability, UICollectPopup.CollectableItemType.Ability, true);
				}
			}
			// A vehicle counts as an upgrade when it can be built or upgraded with no
			// missing-resource or lock flag set. It counts as active only if a driver uses this
			// vehicle's ID. Example: CanUpgrade|UpgradeMissingRes fails this test but passes the
			// MR test below.
			if ((itemState & (ConfigItem.ItemState.CanBuild | ConfigItem.ItemState.CanUpgrade)) != ConfigItem.ItemState.None && (itemState & (ConfigItem.ItemState.BuildMissingRes | ConfigItem.ItemState.UpgradeMissingRes | ConfigItem.ItemState.Locked)) == ConfigItem.ItemState.None)
			{
				this.m_vehicleUpgrades_wip++;
				if (text != null && StateConvoy.Inst.GetDriverForVehicleUID(text) != null)
				{
					this.m_activeVehicleUpgrades_wip++;
				}
				if (vehicle != null)
				{
					this.m_vehicleClassUpgrades_wip[(int)vehicle.Class] += 1;
				}
			}
			if ((itemState & (ConfigItem.ItemState.BuildMissingRes | ConfigItem.ItemState.UpgradeMissingRes)) != ConfigItem.ItemState.None && (itemState & ConfigItem.ItemState.Locked) == ConfigItem.ItemState.None)
			{
				this.m_vehicleUpgradesMR_wip++;
				if (text != null && StateConvoy.Inst.GetDriverForVehicleUID(text) != null)
				{
					this.m_activeVehicleUpgradesMR_wip++;
				}
				if (vehicle != null)
				{
					this.m_vehicleClassUpgradesMR_wip[(int)vehicle.Class] += 1;
				}
			}
			// A collectable, unlocked vehicle with both a current config and a vehicle item UID is
			// queued on the collect popup under its base ID.
			if ((itemState & ConfigItem.ItemState.CanCollect) != ConfigItem.ItemState.None && (itemState & ConfigItem.ItemState.Locked) == ConfigItem.ItemState.None && !string.IsNullOrEmpty(currentConfigId) && !string.IsNullOrEmpty(vehicleItemUID))
			{
				SingletonMonoUI<UICollectPopup>.Instance.AddCollectableItem(baseID, UICollectPopup.CollectableItemType.Vehicle, true);
			}
		}

		private int m_prevTotalVehiclesHealth;

		/// <summary>
		/// Sums TrueHealth over vehicles assigned to convoy drivers. It skips null slots, HQ and
		/// turret drivers, and drivers with no vehicle UID or no matching vehicle.
		/// </summary>
		private int TotalVehiclesHealth()
		{
			int num = 0;
			for (int i = 0; i < StateConvoy.Inst.Drivers.Count; i++)
			{
				StateDriver stateDriver = StateConvoy.Inst.Drivers[i];
				if (stateDriver != null)
				{
					if (!stateDriver.IsHQ())
					{
						if (!stateDriver.DriverID.Equals(UIPaths.DriverTurret))
						{
							StateVehicle stateVehicle = null;
							string iDVehicle = StateConvoy.Inst.Drivers[i].IDVehicle;
							if (!string.IsNullOrEmpty(iDVehicle))
							{
								stateVehicle = StateGarage.Inst.FindByUID(iDVehicle);
							}
							if (stateVehicle != null)
							{
								num += stateVehicle.TrueHealth;
							}
						}
					}
				}
			}
			return num;
		}

		private GameObject m_ofsIndicator;

		/// <summary>
		/// Raises the health event only when the sum differs from the last poll.
		/// </summary>
		private void CheckVehicleHealths()
		{
			int num = this.TotalVehiclesHealth();
			if (num != this.m_prevTotalVehiclesHealth)
			{
				UIMapEvents.NotifyVehiclesHealthChanged();
				this.m_prevTotalVehiclesHealth = num;
			}
		}

		/// <summary>
		/// Counts filled driver slots (not HQ, not turret, non-empty ID) up to the level's
		/// MaxDrivers. If there are fewer, the first empty slot gets the first config driver that
		/// is neither turret nor HQ, is unlocked at this level and is not already in the convoy. At
		/// most one slot is filled per call.
		/// </summary>
		private void CheckDrivers()
		{
			int maxDrivers = ConfigData.Inst.GetPlayerLevel(StateData.Inst.Level).MaxDrivers;
			int num = 0;
			for (int i = 0; i < StateConvoy.Inst.Drivers.Count && num < maxDrivers; i++)
			{
				StateDriver stateDriver = StateConvoy.Inst.Drivers[i];
				if (stateDriver != null && !stateDriver.IsHQ() && !stateDriver.DriverID.Equals(UIPaths.DriverTurret) && !string.IsNullOrEmpty(stateDriver.DriverID))
				{
					num++;
				}
			}
			if (num < maxDrivers)
			{
				for (int j = 0; j < StateConvoy.Inst.Drivers.Count; j++)
				{
					StateDriver stateDriver2 = StateConvoy.Inst.Drivers[j];
					if (string.IsNullOrEmpty(stateDriver2.DriverID))
					{
						foreach (ConfigDriver configDriver in ConfigData.Inst.Drivers.Values)
						{
							ConfigItem item = ConfigData.Inst.GetItem(configDriver.ID);
							if (!configDriver.ID.Equals(UIPaths.DriverTurret) && !configDriver.ID.Equals(UIPaths.DriverHQ) && StateData.Inst.Level >= item.MinimumLevel)
							{
								StateDriver stateDriver3 = StateConvoy.Inst.Drivers.Find((StateDriver x) => x.DriverID == configDriver.ID);
								if (stateDriver3 == null)
								{
									GameExchangeDriverCommand.DoIt(j, configDriver.ID);
									break;
								}
							}
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Tutorial triggers fire while the level equals their trigger level, and the
		/// unseen-mission count is rebuilt from SeenMissionUIDs.
		/// </summary>
		private void CheckForNewStuff()
		{
			if (StateData.Inst.Level == MapTutorial.MissionsTutorialTriggerLevel)
			{
				TutorialEvents.NotifyTutorialTryTrigger("mt.missions_button");
			}
			if (StateData.Inst.Level == ConfigConsts.Inst.MinLevelPVP)
			{
				TutorialEvents.NotifyTutorialTryTrigger("mt.xp_button");
			}
			this.m_missionNotifications = 0;
			for (int i = 0; i < StateManager.Instance.StateData.Missions.Count; i++)
			{
				if (!StateManager.Instance.Memento.SeenMissionUIDs.Contains(StateManager.Instance.StateData.Missions[i].UID))
				{
					this.m_missionNotifications++;
				}
			}
		}

		private void InitLayoutStuff()
		{
			// Runs once. Splitting lets one prefab serve several layout names, and every instance
			// slot starts null.
			if (this.m_splitLayouts == null)
			{
				this.m_splitLayouts = new string[this.m_layouts.Length][];
				for (int i = 0; i < this.m_layouts.Length; i++)
				{
					this.m_splitLayouts[i] = this.m_layouts[i].Split(new char[]
					{
						','
					});
				}
				this.m_instantiatedLayoutPrefabs = new GameObject[this.m_layouts.Length];
				for (int j = 0; j < this.m_instantiatedLayoutPrefabs.Length; j++)
				{
					this.m_instantiatedLayoutPrefabs[j] = null;
				}
			}
		}

		/// <summary>
		/// Instantiates, at most once, the prefab whose name list contains the layout, and places
		/// it just after LayoutsHelper in sibling order. Names must match exactly, spaces included,
		/// and an unknown name does nothing. The assertion catches a prefab already placed in the
		/// scene.
		/// </summary>
		public void LoadLayout(string layout)
		{
			this.InitLayoutStuff();
			for (int i = 0; i < this.m_splitLayouts.Length; i++)
			{
				int num = Array.IndexOf<string>(this.m_splitLayouts[i], layout);
				if (num != -1)
				{
					if (this.m_instantiatedLayoutPrefabs[i] == null)
					{
						foreach (object obj in base.transform)
						{
							Transform transform = (Transform)obj;
							DebugUtils.Assert(!transform.name.Equals(this.m_layoutPrefabs[i].name), "prefab already in the map scene");
						}
						this.m_instantiatedLayoutPrefabs[i] = Utilities.InstantiateUIPrefab(this.m_layoutPrefabs[i], base.transform, true);
						this.m_instantiatedLayoutPrefabs[i].transform.SetSiblingIndex(this.m_layoutsHelper.transform.GetSiblingIndex() + 1);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Matches by prefab name rather than layout name and returns a new inactive instance. If
		/// the prefab is already instantiated, or nothing matches, it returns null.
		/// </summary>
		public GameObject LoadPrefab(string name)
		{
			this.InitLayoutStuff();
			for (int i = 0; i < this.m_layoutPrefabs.Length; i++)
			{
				if (this.m_layoutPrefabs[i].name.Equals(name))
				{
					if (this.m_instantiatedLayoutPrefabs[i] == null)
					{
						foreach (object obj in base.transform)
						{
							Transform transform = (Transform)obj;
							DebugUtils.Assert(!transform.name.Equals(this.m_layoutPrefabs[i].name), "prefab already in the map scene");
						}
						this.m_instantiatedLayoutPrefabs[i] = Utilities.InstantiateUIPrefab(this.m_layoutPrefabs[i], base.transform, true);
						this.m_instantiatedLayoutPrefabs[i].transform.SetSiblingIndex(this.m_layoutsHelper.transform.GetSiblingIndex() + 1);
						this.m_instantiatedLayoutPrefabs[i].SetActive(false);
						return this.m_instantiatedLayoutPrefabs[i];
					}
					break;
				}
			}
			return null;
		}

		/// <summary>
		/// Deferred so that the inventory event is raised from the next Update rather than by the
		/// caller.
		/// </summary>
		public void NotifyUpdateInvetoryAfterPause()
		{
			this.m_notifyUpdateInvetoryAfterPause = true;
		}
}
