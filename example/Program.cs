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

	static void Map()
	{
		RegisterScene("Map",
			new SceneObject("Main Camera", typeof(Camera)) { Tag = "MainCamera" },
			new SceneObject("MapMain", typeof(MapMain), typeof(CombatMapParameters)),
			MapUI());
	}

	// The map's UI: the camp, and the canvas with each screen under the layouts that show it, its lists made from item prefabs
	public static SceneObject MapUI()
	{
		return new SceneObject("UI", typeof(SpriteStash), typeof(ColorManager), typeof(TutorialManager)) { Children = new[] {
			new SceneObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem)),
			new SceneObject("UICamp", typeof(UICamp)),
			new SceneObject("UIMap", typeof(Canvas), typeof(UIMap)) { Children = new[] {
				Screen("playerName", typeof(UIPlayerNameLayout)),
				Screen("outOfFuel", typeof(UIOutOfFuelPopup)),
				Screen("workshop", typeof(UIWorkshopLayout), List(typeof(UIWorkshopScrollContent), Prefab(typeof(UIWorkshopPanel), "m_healthImages", 3, "m_prefabResourceItem", Prefab(typeof(UIResourceItem))))),
				Screen("garage,garageWeapon,garageAbility", typeof(UIGarageLayout), Screen("garageWeapon", typeof(UIGarageWeaponLayout), List(typeof(UIWeaponScrollContent), Prefab(typeof(UIGarageItemPanel), "m_upgradeItem", 3, "m_upgradeSpecialist", 7, "m_statUpgradeItem", 3)))),
				Screen("missingResourcesPopUp", typeof(UIMissingResourcesPopup)),
				Screen("collectPopUp", typeof(UICollectPopup)),
				Screen("missionRewardPopUp,treasureRewardPopUp", typeof(UIRewardPopup), g => Set(g.GetComponent<UIRewardPopup>(), "m_prefabRewardItem", Prefab(typeof(UIRewardItem)).GetComponent<UIRewardItem>())) } } } };
	}

	static SceneObject Screen(string layouts, Type part, params SceneObject[] children) { return Screen(layouts, part, null, children); }

	static SceneObject Screen(string layouts, Type part, Action<GameObject> setup, params SceneObject[] children)
	{
		return new SceneObject(layouts, typeof(RectTransform), typeof(UIShowHide), part) { Children = children, Setup = g => { Set(g.GetComponent<UIShowHide>(), "m_layouts", layouts.Split(',')); setup?.Invoke(g); } };
	}

	// a scroll view whose content makes a `panel` prefab an item
	static SceneObject List(Type content, GameObject panel)
	{
		return new SceneObject("Scroll", typeof(RectTransform), typeof(UnityEngine.UI.ScrollRect)) { Children = new[] {
			new SceneObject("Content", typeof(RectTransform), typeof(UnityEngine.UI.HorizontalLayoutGroup), content) { Setup = g => Set(g.GetComponent(content), "m_prefab", panel) } } };
	}

	// a prefab of `part`, its arrays (field, length) holding parts of their own, its other fields (field, prefab) set to prefabs
	static GameObject Prefab(Type part, params object[] arrays)
	{
		RegisterPrefab("UI/" + part.Name, () =>
		{
			GameObject g = new GameObject(part.Name, typeof(RectTransform), part);
			for (int i = 0; i < arrays.Length; i += 2)
			{
				if (arrays[i + 1] is GameObject p) { Set(g.GetComponent(part), (string)arrays[i], p.GetComponent(Field(part, (string)arrays[i]).FieldType)); continue; }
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
			new SceneObject("CombatMain", typeof(CombatMain)));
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
		for (int i = 0; i < frames && !GameScenes.MapUp; i++)
		{
			Frame(1f / 60f);
			System.Threading.Thread.Sleep(5);
		}
		Console.WriteLine(GameScenes.MapUp ? "== the map is up after " + Time.frameCount + " frames" : "== the map is not up after " + frames + " frames");
		return GameScenes.MapUp ? 0 : 1;
	}
}
