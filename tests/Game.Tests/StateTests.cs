using System.IO;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;

// The player's state from the server's deltas, the settings and memento kept on the device, the achievements.
public class StateTests : GameTest
{
	public StateTests()
	{
		new GameObject("GameApplication").AddComponent<GameApplication>();
		ConfigManager.HardReset();
		StateManager.HardReset();
		string dir = Path.Combine(EngineHost.ResourcesPath, "../../stubs/GameServer/Data/config");
		foreach (string sheet in new[] { "Missions", "Tasks", "Vehicles", "Weapons", "Items", "TimeCosts", "Production" })
		{
			ConfigData.Inst.ApplyConfig(JSONArray.Parse(File.ReadAllText(Path.Combine(dir, sheet + ".json"))), (ConfigData.ConfigSheet)System.Enum.Parse(typeof(ConfigData.ConfigSheet), sheet), ConfigData.Mode.Write, false);
		}
	}

	static void Apply(string operations)
	{
		StateManager.Instance.ApplyJsonDelta(JSONObject.Parse("{\"operations\": " + operations + "}"));
	}

	[Fact]
	public void TheNewPlayersStateThenAChangeAreReadThroughTheStateClasses()
	{
		Authenticate();
		Assert.Equal(1, StateData.Inst.Level);
		Assert.Equal(500, StateWallet.Inst.Coins);
		Assert.Equal("n_city_a", StateConvoy.Inst.CurrentNode);
		Assert.Equal("drv_anna", StateConvoy.Inst.GetDriverForVehicleUID("veh_start_truck").DriverID);
		Assert.Equal("wpn_rocket.1", StateGarage.Inst.FindByUID("veh_start_hq").GetEquipedWeapon());
		Assert.Equal(2, StateGarage.Inst.GetActiveVehicles().Count);
		Assert.Equal(5, StateInventory.Inst.GetAmount("res_scrap"));
		Assert.Equal(MissionType.story, StateData.Inst.Missions[0].MissionType);
		StatePOI ambush = StatePointsOfInterest.Inst.FindFirstEnemy("n_ambush_1");
		Assert.Equal(BattleType.Ambush, ambush.BattleType);
		Assert.Equal("wpn_cannon.1", ambush.GetEnemies()[1].GetWeapon().ID);
		Assert.Equal(POIType.production, StatePointsOfInterest.Inst.FindByNode("n_road_1").POIType);

		Apply("[[\"=\", [\"wallet\", \"coins\"], 450], [\"=\", [\"inventory\", \"slots\", 8, \"amount\"], 2], [\"=\", [\"convoy\", \"currentNode\"], \"n_road_1\"]," +
			"[\"+\", [\"garage\", \"vehicles\", 3], {\"id\": \"v9\", \"vehicleId\": \"veh_buggy.1\", \"slots\": [{\"weapon\": []}]}]," +
			"[\"=\", [\"missions\", 0, \"currentTask\"], 1], [\"-\", [\"pointsOfInterest\", \"pois\", 3], null]]");
		Assert.Equal(450, StateData.Inst.Wallet.Coins);
		Assert.Equal(2, StateInventory.Inst.GetAmount("res_scrap"));
		Assert.Equal("n_road_1", StateData.Inst.Convoy.CurrentNode);
		Assert.Equal(4, StateGarage.Inst.InternalVehicles.Count);
		Assert.Equal("tk_win_ambush", StateData.Inst.Missions[0].CurrentConfigTask().ID);
		Assert.Null(StatePointsOfInterest.Inst.FindFirstEnemy("n_ambush_1"));
	}

	[Fact]
	public void AClientTaskCompletesTheMissionsCurrentTask()
	{
		Authenticate();
		StateData.Inst.TryCompleteClientTask("tk_collect_production.res_oil"); // the story mission's first task is collecting scrap
		Assert.Equal(0, StateData.Inst.Missions[0].CurrentTask);
		StateData.Inst.TryCompleteClientTask("tk_collect_production.res_scrap");
		Assert.Equal(1, StateData.Inst.Missions[0].CurrentTask);
		Assert.Equal(StateData.Inst.Missions[0].UID, StateManager.Instance.Memento.TaskCompletedForMission);
	}

	[Fact]
	public void SettingsMementoAndUserKeyAreThereAfterARestartAndCanBeReset()
	{
		string id, key;
		StateManager.Instance.GetOrCreateUserIdKey(out id, out key);
		StateManager.Instance.Settings.ServerAddress = "http://example";
		StateManager.Instance.Settings.ConfigSheetHash[2] = "h2";
		StateManager.Instance.SaveSettings();
		StateManager.Instance.Memento.TaskCompletedIndex = 2;
		StateManager.Instance.RequestSaveMemento(true);

		EngineHost.Reset();
		StateManager.HardReset();
		string id2, key2;
		StateManager.Instance.GetOrCreateUserIdKey(out id2, out key2);
		Assert.Equal(id + key, id2 + key2);
		Assert.Equal("http://example", StateManager.Instance.Settings.ServerAddress);
		Assert.Equal("h2", StateManager.Instance.Settings.ConfigSheetHash[2]);
		Assert.Equal(2, StateManager.Instance.Memento.TaskCompletedIndex);

		StateManager.Instance.ResetUserIdKey();
		StateManager.Instance.Settings.ResetSettings();
		StateManager.Instance.SaveSettings();
		EngineHost.Reset();
		StateManager.HardReset();
		StateManager.Instance.GetOrCreateUserIdKey(out id2, out key2);
		Assert.NotEqual(id, id2);
		Assert.True(string.IsNullOrEmpty(StateManager.Instance.Settings.ConfigSheetHash[2]));
	}

	[Fact]
	public void AnAchievementIsCollectedOnceWhenItsCounterReachesTheAmount()
	{
		ConfigData.Inst.ApplyConfig(JSONArray.Parse("[{\"ID\": \"ach_fame\", \"AchievementRequired\": \"\", \"Counter\": \"fame\", \"Amount\": 5, \"Reward\": 5}," +
			"{\"ID\": \"ach_more\", \"AchievementRequired\": \"ach_fame\", \"Counter\": \"level\", \"Amount\": 1, \"Reward\": 5}]"), ConfigData.ConfigSheet.Achievements, ConfigData.Mode.Write, false);
		Authenticate();
		StateManager.Instance.RequestCompleteAchievements();
		Assert.Empty(StateData.Inst.CollectedAchievements);

		Apply("[[\"=\", [\"fame\"], 5]]");
		StateManager.Instance.RequestCompleteAchievements();
		Assert.Equal(new[] { "ach_fame", "ach_more" }, StateData.Inst.CollectedAchievements);

		Apply("[]");	// another answer while these two are unanswered: the client's state keeps them, and they are not asked for again
		StateManager.Instance.RequestCompleteAchievements();
		Assert.Equal(new[] { "ach_fame", "ach_more" }, StateData.Inst.CollectedAchievements);
		GameCommandQueue.Instance.Reset();
		Apply("[]");	// all answered: the server's state, which has not collected them; asked for once only
		StateManager.Instance.RequestCompleteAchievements();
		Assert.Empty(StateData.Inst.CollectedAchievements);
		Assert.False(GameCommandQueue.Instance.HasCommands());
	}
}
