using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;
using static UnityEngine.EngineHost;

// The Map scene built from the server stand-in's street map, config sheets and new player's state.
public class MapTests : GameTest
{
	static string Data(string file)
	{
		string dir = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(dir, "stubs/GameServer/Data"))) dir = Path.GetDirectoryName(dir);
		return File.ReadAllText(Path.Combine(dir, "stubs/GameServer/Data", file));
	}

	// Configs and the player's state as the server sends them; edit changes the state first.
	static void LoadGame(Action<JSONObject> edit = null)
	{
		ConfigManager.HardReset();
		StateManager.HardReset();
		foreach (ConfigData.ConfigSheet sheet in Enum.GetValues(typeof(ConfigData.ConfigSheet)))
		{
			string name = sheet.ToString().StartsWith("Lang") ? "LangEnglish" : sheet.ToString();
			try { ConfigData.Inst.ApplyConfig(JSONArray.Parse(Data("config/" + name + ".json")), sheet, ConfigData.Mode.Write, false); }
			catch (FileNotFoundException) { }
		}
		ConfigManager.Instance.LoadMapJson(JSONObject.Parse(Data("streetmap.json")));
		JSONObject state = JSONObject.Parse(Data("newplayer.json"));
		edit?.Invoke(state);
		JSONArray ops = new JSONArray();
		foreach (var pair in state)
			ops.Add(new JSONArray { "+", new JSONArray { pair.Key }, pair.Value });
		StateManager.Instance.ApplyJsonDelta(new JSONObject { { "operations", ops } });
	}

	// A prefab asset: the component, and children with renderers where the map code reads one.
	static T Prefab<T>(string name, params string[] rendered) where T : Component
	{
		RegisterPrefab("MapTests/" + name, () =>
		{
			GameObject go = new GameObject(name, typeof(T), typeof(MeshFilter), typeof(MeshRenderer));
			if (typeof(T) == typeof(MapNodeConnection)) { go.AddComponent<SplineLine>(); go.AddComponent<MapNodeConnectionSpline>(); }
			foreach (string child in rendered)
			{
				GameObject c = new GameObject(child, typeof(MeshRenderer));
				c.transform.SetParent(go.transform, false);
				c.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
				typeof(T).GetField(child, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(go.GetComponent<T>(), c);
			}
			return go;
		});
		return Resources.Load<GameObject>("MapTests/" + name).GetComponent<T>();
	}

	static void Set(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
	}

	static void LoadMap(Action<JSONObject> edit = null)
	{
		RegisterPrefab(UIPaths.PrefabAssetBundleManager, typeof(AssetBundleManager));
		RegisterScene("AppStart", new SceneObject("GameApplication", typeof(GameApplication)), new SceneObject("GameHTTPClient", typeof(GameHTTPClient)));
		LoadScene("AppStart");
		LoadGame(edit);
		RegisterPrefab(UIPaths.MAP_PREFABS + UIPaths.PrefabMapFOW, typeof(MapFOW), typeof(MeshFilter), typeof(MeshRenderer));
		RegisterPrefab(UIPaths.MAP_PREFABS + UIPaths.PrefabMapRouteLine, typeof(MapRouteLine), typeof(MeshFilter), typeof(MeshRenderer));
		RegisterPrefab(UIPaths.MAP_PREFABS + UIPaths.PrefabBigMapStorm, typeof(MapStorm));
		RegisterScene("Map",
			new SceneObject("NodeContainer"),
			new SceneObject("MapNodeManager", typeof(MapNodeManager)) { Setup = go =>
			{
				MapNodeManager m = go.GetComponent<MapNodeManager>();
				Set(m, "m_prefabMapNodeConnection", Prefab<MapNodeConnection>("Connection"));
				Set(m, "m_prefabMapNode", Prefab<MapNode>("Node", "m_ring", "m_shadow"));
				Set(m, "m_prefabMapCity", Prefab<MapNode>("City", "m_ring", "m_shadow"));
				Set(m, "m_prefabMapShelter", Prefab<MapNode>("Shelter", "m_ring", "m_shadow"));
			} },
			new SceneObject("CameraManager", typeof(CameraManager)) { Setup = go => go.transform.position = new Vector3(140f, 0f, 140f),
				Children = new[] { new SceneObject("Main Camera", typeof(Camera)) { Tag = "MainCamera" } } },
			new SceneObject("MapMain", typeof(MapMain), typeof(CombatMapParameters)),
			new SceneObject("MapConvoy", typeof(MapConvoy)) { Children = new[] { new SceneObject("m_helperRing", typeof(MeshRenderer)) },
				Setup = go => Set(go.GetComponent<MapConvoy>(), "m_helperRing", go.transform.Find("m_helperRing").gameObject) },
			new SceneObject("Tutorial", typeof(TutorialManager), typeof(MapTutorial)),
			new SceneObject("MapInput", typeof(MapInput), typeof(CustomInput), typeof(TweakableUI)) { Setup = go =>
				Set(go.GetComponent<MapInput>(), "m_mapLinePrefab", Prefab<MapLine>("MapLine").gameObject) });
		LoadScene("Map");
		RunFrames(3);
	}

	[Fact]
	public void MapIsBuiltFromStreetMapAndState()
	{
		LoadMap();
		MapNodeManager nodes = MapNodeManager.Instance;
		Assert.Equal(ConfigMap.Inst.AllNodesSlow.Length, nodes.AllNodes.Count);
		Assert.Equal(ConfigMap.Inst.AllConnections.Count, nodes.AllConnections.Count);
		Assert.Contains("n_road_1", nodes.FindAllConnectedSlow("n_city_a"));
		Assert.Equal(MapConvoy.Instance.Position2D, nodes.FindNode("n_city_a").Position2D);
	}
}
