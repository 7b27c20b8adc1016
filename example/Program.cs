using System;
using UnityEngine;
using static UnityEngine.EngineHost;

// The engine's part of a start: the AppStart scene as Unity would build it, the scenes and prefabs the
// game loads by name, the button a user presses, and the frames. Everything else is the game's code.
public static class GameScenes
{
	public static void Register()
	{
		AppStart();
		Map();
		Combat();
		RegisterScene("ResetConnection", new SceneObject("UIResetConnection", typeof(UIResetConnection)));
		RegisterScene("NoNetwork", new SceneObject("UINoNetworkPopup", typeof(UINoNetworkPopup)));
		RegisterScene("NewBuild", new SceneObject("UINewBuildPopup", typeof(UINewBuildPopup)));
		RegisterPrefab(UIPaths.PrefabAssetBundleManager, typeof(AssetBundleManager));
		RegisterAssetFolder("Audio", typeof(AudioClip));
	}

	static void AppStart()
	{
		RegisterScene("AppStart",
			new SceneObject("GameApplication", typeof(GameApplication)),
			new SceneObject("AndroidHub", typeof(AndroidHub)),
			new SceneObject("GameHTTPClient", typeof(GameHTTPClient)),
			new SceneObject("UIMapEvents", typeof(UIMapEvents)),
			new SceneObject("AudioController", typeof(AudioController)),
			new SceneObject("StoreHub", typeof(StoreHub)),
			new SceneObject("VideoAdHub", typeof(VideoAdHub)),
			new SceneObject("AppStart", typeof(AppStartMain), typeof(SpreadsheetConnector)),
			new SceneObject("AppStartFlag", typeof(AppStartFlag)));
	}

	// The map: nodes and roads made from prefabs, the main camera over the map's middle, the convoy, input and the UI
	static void Map()
	{
		RegisterPrefab(UIPaths.MAP_PREFABS + UIPaths.PrefabMapFOW, typeof(MapFOW), typeof(MeshFilter), typeof(MeshRenderer));
		RegisterPrefab(UIPaths.MAP_PREFABS + UIPaths.PrefabMapRouteLine, typeof(MapRouteLine), typeof(MeshFilter), typeof(MeshRenderer));
		RegisterPrefab(UIPaths.MAP_PREFABS + UIPaths.PrefabBigMapStorm, typeof(MapStorm));
		RegisterScene("Map",
			new SceneObject("NodeContainer"),
			new SceneObject("MapNodeManager", typeof(MapNodeManager)) { Setup = g => {
				Set(g.GetComponent<MapNodeManager>(), "m_prefabMapNodeConnection", MapPrefab("Connection", typeof(MapNodeConnection), typeof(SplineLine), typeof(MapNodeConnectionSpline)).GetComponent<MapNodeConnection>());
				foreach (string kind in new[] { "Node", "City", "Shelter" })
					Set(g.GetComponent<MapNodeManager>(), "m_prefabMap" + kind, MapPrefab(kind, typeof(MapNode)).GetComponent<MapNode>()); } },
			new SceneObject("MainCamera", typeof(Camera), typeof(CameraManager)) { Tag = "MainCamera", Setup = g => {
				g.transform.position = new Vector3(140f, 0f, 140f);
				g.transform.rotation = Quaternion.Euler(60f, 0f, 0f);
				Set(g.GetComponent<CameraManager>(), "m_targetCamera", g.GetComponent<Camera>());
				Set(g.GetComponent<CameraManager>(), "m_curveDown", AnimationCurve.Linear(0f, 0f, 1f, 1f));
				Set(g.GetComponent<CameraManager>(), "m_zoomCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f)); } },
			new SceneObject("MapMain", typeof(MapMain), typeof(CombatMapParameters), typeof(AndroidGPHub)),
			new SceneObject("MapTutorial", typeof(MapTutorial), typeof(SharedTutorial)) { Setup = g => Wired(UIPaths.MAP_PREFAB_UI + UIPaths.PrefabUIKenBurnsPopup, typeof(RectTransform), typeof(UIKenBurnsPopup)), Children = new[] { new SceneObject("UITutorialMsgPopup", typeof(RectTransform), typeof(UITutorialMsgPopup)) } }, // the intro's story popup: its picture, frame and text
			new SceneObject("MapConvoy", typeof(MapConvoy)) { Setup = g => Set(g.GetComponent<MapConvoy>(), "m_helperRing", Rendered(g, "m_helperRing")) },
			new SceneObject("MapInput", typeof(MapInput), typeof(CustomInput), typeof(TweakableUI)) { Setup = g => Set(g.GetComponent<MapInput>(), "m_mapLinePrefab", MapPrefab("MapLine", typeof(MapLine))) },
			MapUI(),
			new SceneObject("MapAudio", typeof(MapAudio)));
	}

	// a map prefab with a mesh; nodes get the rendered ring, shadow and icons their code colours
	static GameObject MapPrefab(string name, params Type[] parts)
	{
		RegisterPrefab("Map/" + name, () =>
		{
			GameObject g = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
			foreach (Type t in parts) g.AddComponent(t);
			if (g.GetComponent<MapNode>() != null)
				foreach (string part in new[] { "m_ring", "m_shadow", "m_resource", "m_enemy" })
					Set(g.GetComponent<MapNode>(), part, Rendered(g, part));
			return g;
		});
		return Resources.Load<GameObject>("Map/" + name);
	}

	static GameObject Rendered(GameObject parent, string name)
	{
		GameObject c = new GameObject(name, typeof(MeshRenderer), typeof(UnityEngine.UI.Image));
		c.transform.SetParent(parent.transform, false);
		c.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
		return c;
	}

	// The map's UI: the camp, and the canvas with each screen under the layouts that show it, its lists made from item prefabs
	public static SceneObject MapUI()
	{
		return new SceneObject("UI", typeof(SpriteStash), typeof(ColorManager), typeof(TutorialManager), typeof(UIVehicleRender)) { Setup = Lights, Children = new[] {
			new SceneObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem)),
			new SceneObject("UICamp", typeof(UICamp)) { Setup = Camp },
			new SceneObject("UIMap", typeof(Canvas), typeof(UIMap)) { Setup = g => Layouts(g, ("missingResourcesPopUp,productionMissingResourcesPopUp", typeof(UIMissingResourcesPopup), null),
				("productionPopUp", typeof(UIProductionPopup), p => Set(p.GetComponent<UIProductionPopup>(), "m_prefabResourceItem", Prefab(typeof(UIResourceItem)).GetComponent<UIResourceItem>())),
				("confirmAidPopUp", typeof(UIConfirmAidMissionPopup), p => { Set(p.GetComponent<UIConfirmAidMissionPopup>(), "m_prefabResourceItem", Prefab(typeof(UIResourceItem)).GetComponent<UIResourceItem>()); Set(p.GetComponent<UIConfirmAidMissionPopup>(), "m_prefabRewardItem", Prefab(typeof(UIRewardItem)).GetComponent<UIRewardItem>()); }),
				("confirmCollect", typeof(UIConfirmCollectPopup), null), ("premiumRepairPopUp,finishUpgradePopUp", typeof(UIUsePremiumPopup), g => Wire(g, 2))), Children = new[] {
				Screen("playerName", typeof(UIPlayerNameLayout)),
				new SceneObject("HUD", typeof(RectTransform), typeof(UICoinsPanel), typeof(UIBigMapButtons), typeof(UIHeaderResourcesHelper)) { Setup = Hud, Children = new[] {
					new SceneObject("UIFuelBar", typeof(RectTransform), typeof(UIFuelBar)), new SceneObject("UIDriverButtons", typeof(RectTransform), typeof(UIDriverButtons)) } },
				Screen("outOfPremium", typeof(UIOutOfPremiumPopup)),
				Screen("outOfFuel", typeof(UIOutOfFuelPopup)),
				Screen("videoPopUp,videoNotAvailablePopUp", typeof(UnityEngine.UI.Image), g => Child(g, "Button", typeof(RectTransform), typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => g.GetComponent<UIShowHide>().ChangeLayout(UIShowHide.Back))), // the video ad's popups: a plain panel, its button goes back
				Screen("workshop", typeof(UIWorkshopLayout), List(typeof(UIWorkshopScrollContent), Prefab(typeof(UIWorkshopPanel), "m_healthImages", 3, "m_prefabResourceItem", Prefab(typeof(UIResourceItem))))),
				Screen("garage,garageWeapon,garageAbility", typeof(UIGarageLayout), Screen("garageWeapon", typeof(UIGarageWeaponLayout), List(typeof(UIWeaponScrollContent), Prefab(typeof(UIGarageItemPanel), "m_upgradeItem", 3, "m_upgradeSpecialist", 7, "m_statUpgradeItem", 3, "m_buttonOk", new[] { typeof(UnityEngine.UI.Button), typeof(UnityEngine.UI.Image) })))),
				Screen("collectPopUp", typeof(UICollectPopup)),
				Screen("premiumShopScreen", typeof(UIPremiumShopScreen), List(typeof(UIPremiumShopScrollContent), Prefab(typeof(UIPremiumShopPanel)))),
				new SceneObject("UICampButtons", typeof(RectTransform), typeof(UICampButtons)) { Setup = g => { Wire(g, 2); g.SetActive(false); } },
				Screen("driverPopup", typeof(UIDriverPopup), g => { Set(g.GetComponent<UIDriverPopup>(), "m_driverPrefab", Wired("UI/UIDriver", typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button), typeof(UIDriver))); Wire(g, 1); }),
				Screen("missionRewardPopUp,treasureRewardPopUp", typeof(UIRewardPopup), g => Set(g.GetComponent<UIRewardPopup>(), "m_prefabRewardItem", Prefab(typeof(UIRewardItem)).GetComponent<UIRewardItem>())),
				Screen("garage", typeof(UIGarageFilter), List(typeof(UIVehicleScrollContent), Prefab(typeof(UIGarageVehiclePanel), "m_healthImages", 3))),
				Screen("garageAbility", typeof(UIGarageAbilityLayout), List(typeof(UIAbilityScrollContent), Resources.Load<GameObject>("UI/UIGarageItemPanel"))),
				Screen("levelupPopUp", typeof(UILevelupPopup), g => Set(g.GetComponent<UILevelupPopup>(), "m_uiLevelUpPrefab", Prefab(typeof(UILevelUpItem)))),
				new SceneObject("UIAssetLoadingPopup", typeof(RectTransform), typeof(UIAssetLoadingPopup)),
				new SceneObject("UIXPLevelsPanel", typeof(RectTransform), typeof(UIXPLevelsPanel)),
				Screen("playerInfo", typeof(UIPlayerInfo), g => { Set(g.GetComponent<UIPlayerInfo>(), "m_prefabLeaderboardEntry", Prefab(typeof(UILeaderboardEntry))); Set(g.GetComponent<UIPlayerInfo>(), "m_prefabBattleLogEntry", Prefab(typeof(UIBattleLogEntry))); }),
				Screen("settings", typeof(UISettingsLayout), g => Set(g.GetComponent<UISettingsLayout>(), "m_graphicsSelected", Array.ConvertAll(new int[5], i => Child(g, "graphics")))),
				Screen("credits", typeof(UICreditsLayout)),
				Screen("cityPopUp,battlePopUp,ambushPopUp", typeof(UICityBattlePopup), g => { UICityBattlePopup p = g.GetComponent<UICityBattlePopup>(); UICitySellHelper s = g.GetComponentInChildren<UICitySellHelper>();
					Set(p, "m_sellPanel", s); Set(s, "m_cityBattlePopup", p); Set(p, "m_prefabRewardItem", Prefab(typeof(UIRewardItem)).GetComponent<UIRewardItem>()); Arrays(g, 3); Arrays(s.gameObject, 7);
					GameObject ambush = Child(g, "m_ambushGroup", typeof(RectTransform)); Set(p, "m_ambushGroup", ambush); foreach (string f in new[] { "m_ambushWin", "m_ambushLose", "m_ambushBail" }) Set(p, f, Child(ambush, f, typeof(RectTransform)));
					Wired(UIPaths.MAP_PREFAB_UI + UIPaths.PrefabUIBattleVehicle, typeof(RectTransform), typeof(UIBattleVehicle)); }, new SceneObject("Sell", typeof(RectTransform), typeof(UICitySellHelper))),
				new SceneObject("UIHasBlockingCommand", typeof(RectTransform), typeof(UIHasBlockingCommand)),
				Screen("missions", typeof(UIMissionsLayout), Missions(false)),
				Screen("missionWelcome", typeof(UIMissionWelcomePopup), Missions(true)),
				Screen("taskCompletedPopUp", typeof(UITaskCompletedPopUp), g => Set(g.GetComponent<UITaskCompletedPopUp>(), "m_prefabMissionPanel", MissionPanel().GetComponent<UIMissionPanel>())),
				Screen("resources", typeof(UIInventoryLayout), Inventory, List(typeof(UIResourceScrollContent), InventoryItem())) } } } };
	}

	// an item of the inventory's list: icon, amount, progress circle and its name's text
	static GameObject InventoryItem()
	{
		RegisterPrefab("UI/UIInventoryItemRecipe", () => { GameObject g = new GameObject("UIInventoryItemRecipe", typeof(RectTransform), typeof(UIInventoryItemRecipe));
			Set(g.GetComponent<UIInventoryItemRecipe>(), "m_description", Child(g, "m_description", typeof(RectTransform), typeof(UnityEngine.UI.Text))); Wire(g, 1); return g; });
		return Resources.Load<GameObject>("UI/UIInventoryItemRecipe");
	}

	// the inventory: its trading tab with a row made for each city from a prefab, its crafting tab with the 8 crafting resources
	static void Inventory(GameObject g)
	{
		RegisterPrefab("UI/UIInventoryCity", () => { GameObject c = new GameObject("UIInventoryCity", typeof(RectTransform), typeof(UIInventoryCity)); Arrays(c, 7); Wire(c, 1); return c; });
		Set(g.GetComponent<UIInventoryLayout>(), "m_uiInventoryCityPrefab", Resources.Load<GameObject>("UI/UIInventoryCity"));
		Arrays(g, 7);
		Wire(g, 1);
		GameObject crafting = (GameObject)Field(typeof(UIInventoryLayout), "m_crafting").GetValue(g.GetComponent<UIInventoryLayout>());
		for (int i = 0; i < 8; i++) Wire(Child(crafting, "Resource" + i, typeof(RectTransform), typeof(UICraftingResource)), 1);
	}

	// the map's header: its fuel bar and XP panel, and a row of three driver buttons
	static void Hud(GameObject g)
	{
		Set(g.GetComponent<UIHeaderResourcesHelper>(), "m_fuelBar", g.GetComponentInChildren<UIFuelBar>().gameObject);
		Set(g.GetComponent<UIHeaderResourcesHelper>(), "m_xpLevelsPanel", g.transform.parent.GetComponentInChildren<UIXPLevelsPanel>().gameObject);
		UIDriverButtons drivers = g.GetComponentInChildren<UIDriverButtons>();
		GameObject button = Prefab(typeof(UIDriverButton), "m_healthImages", 3);
		Set(drivers, "m_driverButtons", Array.ConvertAll(new int[3], i => { GameObject b = UnityEngine.Object.Instantiate(button, drivers.transform); b.name = "UIDriverButton" + i; return b.GetComponent<UIDriverButton>(); }));
	}

	// the vehicle render's left and right lights
	static void Lights(GameObject g)
	{
		foreach (string side in new[] { "m_leftLights", "m_rightLights" })
			Set(g.GetComponent<UIVehicleRender>(), side, new[] { Child(g, side, typeof(Light)).GetComponent<Light>() });
	}

	// the camp's camera, health bar and lock prefabs, and the camp it loads: three vehicle locators with their frames, and the camera's two paths
	static void Camp(GameObject g)
	{
		Set(g.GetComponent<UICamp>(), "m_healthbar", Prefab(typeof(UICampHealthbar), "m_healthImages", 3).GetComponent<UICampHealthbar>());
		Set(g.GetComponent<UICamp>(), "m_cameraSnapCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
		GameObject camera = Child(g, "CampCamera", typeof(Camera));
		camera.tag = "MainCamera"; // the main one while the camp shows
		Set(g.GetComponent<UICamp>(), "m_campCamera", camera.GetComponent<Camera>());
		RegisterPrefab(UIPaths.MAP_PREFAB_UI + UIPaths.PrefabUICampVehicleLevel, typeof(RectTransform), typeof(UICampVehicleLevel));
		RegisterPrefab(UIPaths.BUNDLED_CAMP_PREFABS + "Camp01", () =>
		{
			GameObject camp = new GameObject("Camp01", typeof(UICampSettings)), locators = Child(camp, UIPaths.ObjectCampLocators);
			for (int i = 1; i <= 3; i++)
			{
				GameObject l = Child(locators, UIPaths.CampVehicle + "." + i, typeof(UICampLocator));
				l.transform.position = new Vector3(10f * i, 0f, 0f);
				Set(l.GetComponent<UICampLocator>(), "m_frame", Mesh(Child(l, "Frame"), "Standard").GetComponent<MeshRenderer>());
			}
			Transform[] Path(float z) { Transform[] p = new Transform[7]; for (int i = 0; i < p.Length; i++) (p[i] = Child(camp, "Point", typeof(UICampSplinePoint)).transform).position = new Vector3(10f * i - 10f, 5f, z); return p; }
			UICampSettings settings = camp.GetComponent<UICampSettings>();
			settings.m_cameraPath = Path(-20f);
			settings.m_cameraTargets = Path(0f);
			return camp;
		});
	}

	// a mission list (on the map, or in the welcome popup) making a panel for each mission and an empty one for a daily not there
	static SceneObject Missions(bool welcome)
	{
		return new SceneObject("Content", typeof(RectTransform), typeof(UIMissionsContent), typeof(UIMissionScrollContent)) { Setup = g => { UIMissionScrollContent c = g.GetComponent<UIMissionScrollContent>(); Set(c, "m_welcomePopup", welcome);
			Set(c, "m_prefabMissionPanel", MissionPanel()); Set(c, "m_prefabEmptyPanel", Prefab(typeof(UIMissionWelcomeEmptyPanel))); } };
	}

	static GameObject MissionPanel() { return Prefab(typeof(UIMissionPanel), "m_prefabResourceItem", Prefab(typeof(UIResourceItem)), "m_prefabTaskPanel", Prefab(typeof(UITaskPanel)), "m_prefabRewardItem", Prefab(typeof(UIRewardItem))); }

	// the screens the map makes from prefabs when their layout first shows (UIMap.LoadLayout)
	static void Layouts(GameObject map, params (string layouts, Type part, Action<GameObject> setup)[] screens)
	{
		Set(map.GetComponent<UIMap>(), "m_layouts", Array.ConvertAll(screens, s => s.layouts));
		Set(map.GetComponent<UIMap>(), "m_layoutPrefabs", Array.ConvertAll(screens, s =>
		{
			RegisterPrefab("UI/Layouts/" + s.part.Name, () => { GameObject g = new GameObject(s.part.Name, typeof(RectTransform), typeof(UIShowHide), s.part); Set(g.GetComponent<UIShowHide>(), "m_layouts", s.layouts.Split(',')); s.setup?.Invoke(g); return g; });
			return Resources.Load<GameObject>("UI/Layouts/" + s.part.Name);
		}));
	}

	// each part's arrays of parts or objects made of `n` children
	static void Arrays(GameObject g, int n)
	{
		foreach (Component c in g.GetComponents<MonoBehaviour>())
			foreach (System.Reflection.FieldInfo f in c.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
			{
				Type e = f.FieldType.GetElementType();
				if (!f.FieldType.IsArray || !(e == typeof(GameObject) || typeof(Component).IsAssignableFrom(e))) continue;
				Array a = Array.CreateInstance(e, n);
				for (int k = 0; k < n; k++)
				{
					GameObject o = Child(g, f.Name + k, typeof(RectTransform));
					a.SetValue(e == typeof(GameObject) ? o : o.GetComponent(e) ?? o.AddComponent(e), k);
				}
				f.SetValue(c, a);
			}
	}

	static SceneObject Screen(string layouts, Type part, params SceneObject[] children) { return Screen(layouts, part, null, children); }

	static SceneObject Screen(string layouts, Type part, Action<GameObject> setup, params SceneObject[] children)
	{
		return new SceneObject(layouts, typeof(RectTransform), typeof(UIShowHide), part) { Children = children, Setup = g => { Set(g.GetComponent<UIShowHide>(), "m_layouts", layouts.Split(',')); setup?.Invoke(g); } };
	}

	// each part's unset fields of parts and objects as children made for them, `depth` levels down
	static void Wire(GameObject g, int depth)
	{
		foreach (Component c in g.GetComponents<Component>())
			for (Type t = c.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
				foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly))
				{
					if (!f.IsDefined(typeof(SerializeField), true) || f.GetValue(c) as UnityEngine.Object != null || !(f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType)) || f.FieldType.IsAbstract) continue;
					GameObject o = new GameObject(f.Name, typeof(RectTransform), typeof(CanvasGroup));
					o.transform.SetParent(g.transform, false);
					if (f.FieldType != typeof(GameObject) && o.GetComponent(f.FieldType) == null) o.AddComponent(f.FieldType);
					if (depth > 1) Wire(o, depth - 1);
					f.SetValue(c, f.FieldType == typeof(GameObject) ? (object)o : o.GetComponent(f.FieldType));
				}
	}

	static GameObject Wired(string path, params Type[] parts)
	{
		RegisterPrefab(path, () => { GameObject g = new GameObject(path, parts); Wire(g, 1); return g; });
		return Resources.Load<GameObject>(path);
	}

	// a scroll view whose content makes a `panel` prefab an item
	static SceneObject List(Type content, GameObject panel)
	{
		return new SceneObject("Scroll", typeof(RectTransform), typeof(UnityEngine.UI.ScrollRect)) { Children = new[] {
			new SceneObject("Content", typeof(RectTransform), typeof(UnityEngine.UI.HorizontalLayoutGroup), content) { Setup = g => Set(g.GetComponent(content), "m_prefab", panel) } } };
	}

	// a prefab of `part`, its arrays (field, length) holding parts of their own, its other fields (field, prefab) set to prefabs or (field, types) to a child of those parts
	static GameObject Prefab(Type part, params object[] arrays)
	{
		RegisterPrefab("UI/" + part.Name, () =>
		{
			GameObject g = new GameObject(part.Name, typeof(RectTransform), part);
			for (int i = 0; i < arrays.Length; i += 2)
			{
				if (arrays[i + 1] is GameObject p) { Set(g.GetComponent(part), (string)arrays[i], p.GetComponent(Field(part, (string)arrays[i]).FieldType)); continue; }
				if (arrays[i + 1] is Type[] parts) { GameObject o = new GameObject((string)arrays[i], parts); o.transform.SetParent(g.transform, false); Set(g.GetComponent(part), (string)arrays[i], o.GetComponent(parts[0])); continue; }
				Type e = Field(part, (string)arrays[i]).FieldType.GetElementType();
				Array a = Array.CreateInstance(e, (int)arrays[i + 1]);
				for (int k = 0; k < a.Length; k++)
				{
					GameObject c = new GameObject(arrays[i] + "" + k, typeof(RectTransform), e);
					c.transform.SetParent(g.transform, false);
					a.SetValue(c.GetComponent(e), k);
				}
				Set(g.GetComponent(part), (string)arrays[i], a);
			}
			return g;
		});
		return Resources.Load<GameObject>("UI/" + part.Name);
	}

	// a field as the scene file sets it
	static void Set(object o, string field, object value) { Field(o.GetType(), field).SetValue(o, value); }

	static System.Reflection.FieldInfo Field(Type t, string field)
	{
		return t.GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance) ?? Field(t.BaseType, field);
	}

	static void Combat()
	{
		RegisterScene("Combat",
			new SceneObject("Main Camera", typeof(Camera)) { Tag = "MainCamera" },
			new SceneObject("CameraManager", typeof(CameraManager)) { Setup = go => { go.transform.position = new Vector3(140f, 0f, 140f);
				Set(go.GetComponent<CameraManager>(), "m_targetCamera", Camera.main); // the scene's link to its camera, and the curves it eases by
				foreach (string curve in new[] { "m_curveDown", "m_zoomCurve" })
					Set(go.GetComponent<CameraManager>(), curve, AnimationCurve.Linear(0f, 0f, 1f, 1f)); } },
			new SceneObject("TutorialManager", typeof(TutorialManager)),
			new SceneObject("CombatMain", typeof(CombatMain), typeof(CombatBuilder), typeof(CombatUnitManager), typeof(CombatTerrainRaycast), typeof(PathGrid), typeof(PathManager),
				typeof(ObjectPoolManager), typeof(CombatInput), typeof(CustomInput), typeof(TweakableUI)) { Setup = go => { GameObject range = new GameObject("RangeEffect", typeof(MeshFilter), typeof(MeshRenderer), typeof(CombatRangeEffect));
					Set(range.GetComponent<CombatRangeEffect>(), "m_materials", Array.ConvertAll(new int[5], i => new Material(Shader.Find("Standard")))); // a material for each RangeEffectType
					Set(go.GetComponent<CombatUnitManager>(), "m_prefabRangeEffect", range); } },
			new SceneObject("UI", typeof(CombatUIController), typeof(ColorManager), typeof(UIVehicleRender), typeof(SpriteStash)) { Setup = go =>
			{
				Lights(go);
				Set(go.GetComponent<ColorManager>(), "m_targetLineGradient", new Gradient());
				CombatVehiclePanelManager panels = Child(go, "VehiclesPanel", typeof(RectTransform), typeof(CombatVehiclePanelManager)).GetComponent<CombatVehiclePanelManager>();
				Set(go.GetComponent<CombatUIController>(), "m_vehiclesPanel", panels);
				Set(panels, "m_panelContainer", Child(panels.gameObject, "Container", typeof(RectTransform)).GetComponent<RectTransform>());
				Set(panels, "m_vehiclePanelRef", Wired("UI/CombatVehiclePanel", typeof(RectTransform), typeof(CombatVehiclePanel)).GetComponent<CombatVehiclePanel>());
				Set(go.GetComponent<CombatUIController>(), "m_pauseButton", Child(go, "Pause", typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>());
				CombatStartPopup start = Child(go, "StartPopup", typeof(RectTransform), typeof(CombatStartPopup)).GetComponent<CombatStartPopup>();
				start.gameObject.SetActive(false);
				Set(go.GetComponent<CombatUIController>(), "m_combatStartPopup", start);
				UnityEngine.UI.Button button = Child(start.gameObject, "Start", typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>();
				button.onClick.AddListener(start.ClickStart);
				Set(start, "m_startButton", button);
				CombatResultPopup result = Child(go, "ResultPopup", typeof(RectTransform), typeof(CombatResultPopup)).GetComponent<CombatResultPopup>(); // the result's three stars
				Set(go.GetComponent<CombatUIController>(), "m_combatResultPopup", result);
				Set(result, "m_stars", Array.ConvertAll(new int[3], i => Child(result.gameObject, "Star" + i, typeof(RectTransform), typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>()));
			} });
		foreach (string bb in new[] { UIPaths.PrefabCombatFriendlyBBIndicator, UIPaths.PrefabCombatEnemyBBIndicator, UIPaths.PrefabCombatFriendlyIndicator, UIPaths.PrefabCombatEnemyIndicator })
			RegisterPrefab(UIPaths.COMBAT_PREFAB_UI + bb, typeof(RectTransform), typeof(UnityEngine.UI.Image));
		foreach (string map in new[] { "map_desert_1", "map_city_1" })
			RegisterPrefab(UIPaths.BUNDLED_PREFAB_MAPS + map, () => CombatMap(map));
		RegisterPrefab(UIPaths.COMBAT_PREFABS + "skid_trail", () => Mesh(new GameObject("skid_trail", typeof(CarSkidTrail)), "Standard"));
		foreach (string veh in new[] { "veh_hq", "veh_truck", "veh_buggy" })
		{
			RegisterPrefab(UIPaths.BUNDLED_PREFAB_VEHICLES + veh, () => Vehicle(veh));
			RegisterPrefab(UIPaths.BUNDLED_VEHICLE_MODELS + veh, () => Mesh(new GameObject("vehicle_" + veh), "Raven/Vehicle-Reflective-Specular"));
		}
		foreach (string turret in new[] { "turret_wpn_mg", "turret_wpn_cannon", "turret_wpn_rocket" })
			RegisterPrefab(UIPaths.BUNDLED_PREFAB_TURRETS + turret, () => Turret(Mesh(new GameObject(turret), "Standard"), UIPaths.ObjectVerticalPart));
		RegisterPrefab(UIPaths.COMBAT_PREFAB_WEAPONS + UIPaths.PrefabCombatWeapon, typeof(CombatWeapon));
		RegisterPrefab(UIPaths.COMBAT_PREFAB_WEAPONS + "ammo_mg", typeof(CombatProjectile));
		RegisterPrefab(UIPaths.COMBAT_PREFAB_WEAPONS + "ammo_cannon", typeof(CombatProjectile));
		RegisterPrefab(UIPaths.COMBAT_PREFAB_WEAPONS + "ammo_rocket", () => { GameObject r = new GameObject("ammo_rocket", typeof(CombatRocket)); Set(r.GetComponent<CombatRocket>(), "m_jetParticleSystem", Child(r, "Jet", typeof(ParticleSystem))); return r; });
		RegisterAsset(UIPaths.COMBAT_UI_TEXTURES + UIPaths.HelperHQ, new Texture2D(1, 1));
		RegisterPrefab(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatUnitRange, typeof(CombatUnitRange), typeof(MeshFilter), typeof(MeshRenderer));
		RegisterPrefab(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatRouteLine2, typeof(CombatRouteLine2), typeof(MeshFilter), typeof(MeshRenderer));
		RegisterPrefab(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatTargetLine, () => { GameObject l = new GameObject("TargetLine", typeof(CombatTargetLine), typeof(MeshFilter), typeof(MeshRenderer)); Set(l.GetComponent<CombatTargetLine>(), "m_reticle", Child(l, "Reticle", typeof(MeshRenderer))); return l; });
		RegisterPrefab(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatDamageArc, typeof(CombatDamageArc), typeof(MeshFilter), typeof(MeshRenderer));
		RegisterPrefab(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatWTIndicator, typeof(RectTransform), typeof(CombatWTIndicator));
		RegisterPrefab(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatTalk, typeof(RectTransform), typeof(CombatUIWorldspaceIcon));
		RegisterPrefab(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatDamageText, typeof(RectTransform), typeof(CombatDamageText));
		foreach (string mat in new[] { "visibility_area", UIPaths.MaterialVisibilityAreaNoWeapon, UIPaths.MaterialFriendlyHelper, UIPaths.MaterialVehicleShadow, UIPaths.MaterialFriendlyReticle,
			UIPaths.MaterialCombatAreaLineYellow, UIPaths.MaterialCombatAreaLineHeal, UIPaths.MaterialCombatAreaLineCamo, UIPaths.MaterialCombatAreaLineCapture, UIPaths.MaterialCombatAreaLineMinefield,
			UIPaths.MaterialCombatAreaEnergy, UIPaths.MaterialCombatAreaHeal, UIPaths.MaterialCombatAreaLookout, UIPaths.MaterialCombatAreaCapture })
			RegisterAsset(UIPaths.COMBAT_UI_MATERIALS + mat, new Material(Shader.Find("Standard")));
		RegisterAsset(UIPaths.COMBAT_MATERIALS + UIPaths.MaterialGenericOutline, new Material(Shader.Find("Standard")));
		RegisterPrefab(UIPaths.COMBAT_PREFABS + UIPaths.PrefabCombatAIManager, typeof(AIManager));
		RegisterPrefab(UIPaths.COMBAT_PREFABS + UIPaths.PrefabCombatAIMain, typeof(CAIMain));
		RegisterPrefab(UIPaths.COMBAT_PREFABS + UIPaths.PrefabCombatAIGroup, typeof(CAIGroup));
		RegisterPrefab(UIPaths.COMBAT_PREFABS + UIPaths.PrefabCombatAIDrive, typeof(CAIDrive));
		RegisterPrefab(UIPaths.COMBAT_PREFABS + UIPaths.PrefabCombatFOW, typeof(CombatFOW), typeof(MeshFilter), typeof(MeshRenderer));
		// abilities: the air strike's plane, its target ring and bombs, the artillery strike's guns, their shells, the ability texts
		RegisterPrefab(UIPaths.COMBAT_PREFAB_DRONES + UIPaths.PrefabCombatPlane, () => { GameObject g = new GameObject("plane", typeof(CombatPlane)); Child(g, UIPaths.ObjectBombHatch); Set(g.GetComponent<CombatPlane>(), "m_lights", new GameObject[0]); return g; });
		RegisterPrefab(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatASTarget, typeof(CombatAirStrikeTarget), typeof(MeshFilter), typeof(MeshRenderer));
		foreach (string w in new[] { UIPaths.PrefabCombatPlaneBombs, UIPaths.PrefabCombatArtilleryStrike })
			RegisterPrefab(UIPaths.COMBAT_PREFAB_WEAPONS + w, () => { GameObject g = new GameObject(w, typeof(CombatWeapon)); Set(g.GetComponent<CombatWeapon>(), "m_cwType", w == UIPaths.PrefabCombatPlaneBombs ? CombatWeapon.CWType.Bomb : CombatWeapon.CWType.ArtilleryStrike); return g; });
		// a shell flies by its own code: its rigidbody has no gravity until a gas canister lands (its code turns gravity on)
		RegisterPrefab(UIPaths.COMBAT_PREFAB_WEAPONS + "ammo_shell", () => { GameObject g = Mesh(new GameObject("ammo_shell", typeof(CombatArtilleryShell), typeof(Rigidbody)), "Standard"); g.GetComponent<Rigidbody>().useGravity = false; Child(g, UIPaths.ObjectParticleTrail, typeof(ParticleSystem)); return g; });
		foreach (string ui in new[] { UIPaths.PrefabCombatAbilityText, UIPaths.PrefabCombatIncoming, UIPaths.PrefabCombatOutOfRange })
			RegisterPrefab(UIPaths.COMBAT_PREFAB_UI + ui, typeof(RectTransform), typeof(UnityEngine.UI.Text));
		// scatter mines: their launcher, the mines it scatters; a combat area's icon; a unit's health bar with its fill
		RegisterPrefab(UIPaths.COMBAT_PREFAB_WEAPONS + UIPaths.PrefabCombatSMLauncher, () => { GameObject g = new GameObject(UIPaths.PrefabCombatSMLauncher, typeof(CombatWeapon)); Set(g.GetComponent<CombatWeapon>(), "m_cwType", CombatWeapon.CWType.ScatterMines); return g; });
		RegisterPrefab(UIPaths.COMBAT_PREFAB_WEAPONS + UIPaths.PrefabCombatScatterMine, typeof(CombatMine), typeof(Rigidbody));
		RegisterPrefab(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatAreaIcon, () => Mesh(new GameObject(UIPaths.PrefabCombatAreaIcon), "Standard"));
		RegisterPrefab(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatNewHealthbar, () => { GameObject g = new GameObject(UIPaths.PrefabCombatNewHealthbar); Child(g, UIPaths.ObjectHealthbarFG, typeof(SpriteRenderer)); return g; });
		// a damaged vehicle's smoke and fire
		foreach (string ps in new[] { UIPaths.PrefabVehicleStateSmoke, UIPaths.PrefabVehicleStateFire })
			RegisterPrefab(UIPaths.COMBAT_PREFAB_PARTICLES + ps, typeof(ParticleSystem));
		RegisterPrefab(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatRewardItem, typeof(RectTransform), typeof(CombatRewardItem)); // a reward on the result popup
	}

	// A combat map asset: locators for both sides, markers, parameters, a sun and flat ground on the Terrain layer.
	static GameObject CombatMap(string name)
	{
		GameObject map = new GameObject(name, typeof(CombatMap)), places = Child(map, UIPaths.ObjectPlaceholders);
		map.GetComponent<CombatMap>().costTexture = new Texture2D(1, 1) { wrapMode = TextureWrapMode.Clamp };
		Child(map, UIPaths.ObjectMarkers);
		Set(Child(map, UIPaths.ObjectMapParameters, typeof(CombatMapParameters)).GetComponent<CombatMapParameters>(), "m_mainParameters", new CombatMapParameters.MainParameters { vehicleRangeMaterial = "visibility_area" });
		Child(map, "Sun", typeof(Light)).GetComponent<Light>().type = LightType.Directional;
		GameObject ground = Child(map, "Ground", typeof(BoxCollider));
		ground.layer = LayerMask.NameToLayer(UIPaths.LayerTerrain);
		ground.GetComponent<BoxCollider>().size = new Vector3(280f, 1f, 280f);
		ground.transform.position = new Vector3(140f, -0.5f, 140f);
		for (int i = 0; i < 4; i++)
			Child(places, i < 2 ? "Friendly" + i : "Enemy_ATT", typeof(CombatLocator)).transform.position = new Vector3(120f + 10f * (i % 2), 0f, i < 2 ? 100f : 160f);
		CombatArea heal = Child(map, "HealArea", typeof(CombatArea)).GetComponent<CombatArea>(); // a heal zone on the second friendly place
		heal.m_type = CombatArea.CombatAreaType.Heal;
		heal.m_size = new Vector2(8f, 8f);
		heal.transform.position = new Vector3(130f, 0f, 100f);
		return map;
	}

	// a vehicle: its rigidbody and box (CarPhysics requires them), four wheels (the front two steer) under it, the turret's place on top, its skid trail
	static GameObject Vehicle(string name)
	{
		GameObject go = Turret(new GameObject(name, typeof(CombatVehicle), typeof(CarPhysics), typeof(CarAIControl), typeof(CarAudio)) { layer = LayerMask.NameToLayer(UIPaths.LayerVehicle) }, UIPaths.ObjectLocationTurret);
		BoxCollider box = go.GetComponent<BoxCollider>();
		box.size = new Vector3(2.4f, 1.6f, 4.8f);
		box.center = new Vector3(0f, 0.8f, 0f);
		go.transform.Find(UIPaths.ObjectLocationTurret).localPosition = new Vector3(0f, 1.4f, 0f);
		for (int i = 0; i < 4; i++)
			Child(go, "wheel_" + (i + 1)).transform.localPosition = new Vector3(i % 2 == 0 ? -1.1f : 1.1f, 0f, i < 2 ? 1.6f : -1.6f);
		Set(go.GetComponent<CarPhysics>(), "m_wheelRadius", 0.4f);
		Set(go.GetComponent<CombatVehicle>(), "m_radius", box.size.z / 2f); // the room its path keeps (at the code's 10 the AI's path searches flood and never end)
		Set(go.GetComponent<CarPhysics>(), "m_prefabSkidTrail", Resources.Load<GameObject>(UIPaths.COMBAT_PREFABS + "skid_trail").transform);
		return go;
	}

	// a part with its muzzle (a vehicle's turret place, a turret's vertical part)
	static GameObject Turret(GameObject go, string part)
	{
		Child(Child(go, part), UIPaths.ObjectTurretMuzzle);
		return go;
	}

	static GameObject Mesh(GameObject go, string shader)
	{
		go.AddComponent<MeshFilter>();
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find(shader));
		return go;
	}

	static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		GameObject go = new GameObject(name, components);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	// Presses the AppStart button named by `server` (Local by default).
	public static void Press(string server)
	{
		AppStartMain start = SingletonMono<AppStartMain>.Instance;
		switch (server)
		{
			case "Spreadsheet": start.SpreadsheetClicked(); break;
			case "Dev": start.DevServerClicked(); break;
			case "Vip": start.VipServerClicked(); break;
			case "Beta": start.BetaServerFakeClicked(); break;
			default: start.LocalServerClicked(); break;
		}
	}

	public static bool MapUp { get { return SingletonMono<MapMain>.Created && SingletonMono<MapMain>.Instance.Initialized; } }
}

public static class Program
{
	// example [Local|Spreadsheet|Dev|Vip|Beta] [frames]
	public static int Main(string[] args)
	{
		string server = args.Length > 0 ? args[0] : "Local";
		int frames = args.Length > 1 ? int.Parse(args[1]) : 3600;
		GameScenes.Register();
		LoadScene("AppStart");
		Frame(1f / 60f);
		GameScenes.Press(server);
		string what = server == "Spreadsheet" ? "combat" : "map"; // the Spreadsheet button starts the combat test setup
		Func<bool> up = () => server == "Spreadsheet" ? SingletonMono<CombatBuilder>.Created && SingletonMono<CombatBuilder>.Instance.MapBuilt : GameScenes.MapUp;
		for (int i = 0; i < frames && !up(); i++)
		{
			Frame(1f / 60f);
			System.Threading.Thread.Sleep(5);
		}
		Console.WriteLine(up() ? "== the " + what + " is up after " + Time.frameCount + " frames" : "== the " + what + " is not up after " + frames + " frames");
		bool ok = up();
		Reset(); // the engine quits: every object disabled (the path search threads end)
		return ok ? 0 : 1;
	}
}
