using System.Linq;
using UnityEngine;
using Xunit;
using static UnityEngine.EngineHost;

// The Map scene the example's start reaches, built from the server stand-in's street map and the new player's state.
public class MapTests : GameTest
{
	static MapNodeManager Nodes { get { return MapNodeManager.Instance; } }

	static void Boot()
	{
		Assert.True(BootToMap());
		RunFrames(5);
	}

	// a finger (the mouse) on the ground at `world`: put down, moved there, or lifted
	static void Finger(Vector3 world, bool? down)
	{
		SetMousePosition(Camera.main.WorldToScreenPoint(world));
		if (down == true) PressMouseButton(0);
		if (down == false) ReleaseMouseButton(0);
		RunFrames(2);
	}

	// drags the convoy from where it stands to a node, as a player does
	static void DragConvoyTo(string node)
	{
		Finger(MapConvoy.Instance.Position2D, true);
		Finger(Nodes.FindNode(node).Position2D, null);
		Finger(Nodes.FindNode(node).Position2D, false);
	}

	static void ApplyState(string ops)
	{
		StateManager.Instance.ApplyJsonDelta(Boomlagoon.JSON.JSONObject.Parse("{\"operations\": " + ops + "}"));
	}

	[Fact]
	public void MapIsBuiltFromStreetMapAndState()
	{
		Boot();
		Assert.Equal(ConfigMap.Inst.AllNodesSlow.Select(n => n.ID).OrderBy(i => i), Nodes.AllNodes.Select(n => n.ID).OrderBy(i => i));
		Assert.Equal(ConfigMap.Inst.AllConnections.Count, Nodes.AllConnections.Count);
		Assert.Equal(Nodes.FindNode("n_city_a").Position2D, MapConvoy.Instance.Position2D);
		Assert.True(Nodes.FindNode("n_city_b").ProbablyLocked);
		// a node's button opens what its state offers
		foreach (var (node, layout) in new[] { ("n_ambush_1", "ambushPopUp"), ("n_road_1", "productionPopUp"), ("n_city_a", "cityPopUp") })
		{
			Nodes.FindNode(node).ItemClicked();
			Assert.Equal(layout, UIShowHide.CurrentLayout);
		}
		Assert.DoesNotContain(LogLines, l => l.StartsWith("[Exception]") && l.Contains("at Map"));
	}

	[Fact]
	public void TapOnTheConvoyOpensItsNode()
	{
		Boot();
		Finger(MapConvoy.Instance.Position2D, true);
		Finger(MapConvoy.Instance.Position2D, false);
		Assert.Equal("n_city_a", MapNode.ClickedNode);
		Assert.Equal("cityPopUp", UIShowHide.CurrentLayout);
	}

	[Fact]
	public void ConvoyDraggedToANodeTravelsThereAndIsRefusedLockedNodesAndMovesWithoutFuel()
	{
		Boot();
		int fuel = StateConvoy.Inst.Fuel;
		DragConvoyTo("n_road_1");
		Assert.True(MapConvoy.Instance.IsMoving);
		Assert.True(RunUntil(() => !MapConvoy.Instance.IsMoving && !GameCommandQueue.Instance.HasCommands(), 10f));
		Assert.Equal("n_road_1", StateConvoy.Inst.CurrentNode);
		Assert.InRange(Vector3.Distance(Nodes.FindNode("n_road_1").Position2D, MapConvoy.Instance.Position2D), 0f, 0.5f);
		Assert.True(StateConvoy.Inst.Fuel < fuel);

		DragConvoyTo("n_city_b"); // locked: no route, the quick tap opens the convoy's node instead
		Assert.False(MapConvoy.Instance.IsMoving);
		Assert.Equal("productionPopUp", UIShowHide.CurrentLayout);
		UIShowHide.AuxChangeLayout("map", true);

		ApplyState("[[\"=\", [\"convoy\", \"fuel\"], 0]]");
		DragConvoyTo("n_city_a");
		Assert.False(MapConvoy.Instance.IsMoving);
		Assert.Equal("outOfFuel", UIShowHide.CurrentLayout);
		Assert.Equal("n_road_1", StateConvoy.Inst.CurrentNode);
	}

	[Fact]
	public void SpawnCheatsInACityPutTheBattleAndTheTreasureOnTheNearestNodesThatShowThem()
	{
		Boot();
		GameApplication.sm_twSpawnPVE.Press(); // the debug menu's cheats
		GameApplication.sm_twForceTreasure.Press();
		Assert.True(RunUntil(() => GameCommandQueue.Instance.Empty, 10f));
		RunFrames(120); // nodes refresh in turns
		Assert.Null(StatePointsOfInterest.Inst.FindByNode("n_city_a"));
		Assert.Equal(BattleType.Attack, StatePointsOfInterest.Inst.FindFirstEnemy("n_road_1").BattleType);
		Nodes.FindNode("n_road_1").ItemClicked();
		Assert.Equal("battlePopUp", UIShowHide.CurrentLayout);
		Assert.DoesNotContain(LogLines, l => l.Contains("ASSERT: node should") || l.Contains("unknown BattleType")); // MapNode's
	}

	[Fact]
	public void FogLiftsFromReachableNodesAndFromANodeOnceUnlocked()
	{
		Boot();
		MapFOW fow = Nodes.FOW;
		Assert.True(fow.GetFOWVisible(MapConvoy.Instance.Position2D));
		Assert.False(fow.GetFOWVisible(Nodes.FindNode("n_shelter_2").Position2D));
		ApplyState("[[\"=\", [\"level\"], 2]]");
		RunFrames(120); // nodes refresh in turns, one phase a fixed step
		Assert.True(fow.GetFOWVisible(Nodes.FindNode("n_shelter_2").Position2D));
	}

	[Fact]
	public void StormsAppearAndMoveWithTheirTimers()
	{
		Boot();
		MapStorm[] storms = Object.FindObjectsOfType<MapStorm>();
		Assert.Equal(StateWeather.Inst.Storms.Count, storms.Length);
		Vector3[] at = storms.Select(s => s.transform.position).ToArray();
		Assert.True(RunUntil(() => storms[0].transform.position != at[0] && storms[1].transform.position != at[1], 5f));
	}

	[Fact]
	public void CameraPansAndZoomsWithinItsBounds()
	{
		Boot();
		Transform cam = Camera.main.transform;
		Vector3 start = cam.position;
		PressMouseButton(0);
		for (int i = 0; i < 40; i++)
		{
			SetTouches(new Touch { fingerId = 0, position = new Vector2(900f, 600f - i * 10f), phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved });
			Frame();
		}
		ReleaseMouseButton(0);
		RunFrames(60);
		Assert.NotEqual(start.z, cam.position.z);
		Assert.InRange(cam.position.x, 140f - 1f, 140f + 1f);
		// two fingers spread apart zoom in; let go, the zoom comes back within its bounds
		CameraManager manager = SingletonMono<CameraManager>.Instance;
		float zoom = manager.Zoom;
		PressMouseButton(0);
		for (int i = 0; i < 30; i++)
		{
			TouchPhase phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved;
			SetTouches(new Touch { fingerId = 0, position = new Vector2(600f - i * 10f, 360f), phase = phase }, new Touch { fingerId = 1, position = new Vector2(700f + i * 10f, 360f), phase = phase });
			Frame();
		}
		ReleaseMouseButton(0);
		Assert.True(manager.Zoom < zoom);
		RunFrames(120);
		Assert.InRange(manager.Zoom, manager.MinZoom - 0.01f, manager.MaxZoom); // it eases back to the bound
	}
}
