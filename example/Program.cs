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
			new SceneObject("MapMain", typeof(MapMain), typeof(CombatMapParameters)));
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
