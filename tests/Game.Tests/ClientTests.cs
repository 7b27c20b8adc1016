using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The client's commands, each through its DoIt and the real queue (GameApplication.Update, GameCommandQueue,
// GameHTTPClient) against the stand-in server (GameTest's GameServer).
public class ClientTests : GameTest
{
	static GameHTTPClient Client => SingletonMonoPersistent<GameHTTPClient>.Instance;

	// the AppStart scene and its local server button, as a user starts the game, until the map's start-up gets are answered
	void StartGame()
	{
		GameServer.Start();
		EngineHost.RegisterPrefab(UIPaths.PrefabAssetBundleManager, typeof(AssetBundleManager));
		EngineHost.RegisterScene("AppStart", new EngineHost.SceneObject("GameApplication", typeof(GameApplication), typeof(AndroidHub)),
			new EngineHost.SceneObject("GameHTTPClient", typeof(GameHTTPClient)), new EngineHost.SceneObject("UIMapEvents", typeof(UIMapEvents)),
			new EngineHost.SceneObject("AudioController", typeof(AudioController)), new EngineHost.SceneObject("StoreHub", typeof(StoreHub)),
			new EngineHost.SceneObject("AppStart", typeof(AppStartMain), typeof(SpreadsheetConnector)), new EngineHost.SceneObject("AppStartFlag", typeof(AppStartFlag)));
		EngineHost.RegisterScene("Map");
		EngineHost.RegisterScene("ResetConnection");
		EngineHost.ClearLog();
		GameCommandQueue.Instance.Reset();
		if (SingletonMonoPersistent<GameApplication>.Created) { Client.Reset(); SingletonMonoPersistent<GameApplication>.Instance.Reset(); } // as UIResetConnection does
		StateManager.HardReset();
		ConfigManager.HardReset();
		EngineHost.LoadScene("AppStart");
		EngineHost.Frame();
		SingletonMono<AppStartMain>.Instance.LocalServerClicked();
		Assert.True(EngineHost.RunUntil(() => GameApplication.LevelToLoad == Scenes.Invalid, 30f));
		EngineHost.RunFrames(5);
		Settle();
		Assert.Equal(SetupState.Done, Client.SetupState);
	}

	// frames until every command is answered, none refused
	static void Settle()
	{
		EngineHost.RunUntil(() => GameCommandQueue.Instance.Empty && Client.ClientState == ClientState.Idle || Client.ClientState == ClientState.Failed, 20f);
		Assert.Equal(ClientState.Idle, Client.ClientState);
		Assert.DoesNotContain(EngineHost.LogLines, l => l.Contains("failed:"));
	}

	static void Move(int cost, params string[] nodes)
	{
		Assert.True(GameMoveConvoyCommand.DoIt(nodes.Select(Node).ToList(), cost));
		Settle();
		Assert.Equal(nodes.Last(), StateConvoy.Inst.CurrentNode);
	}

	static MapNode Node(string id)
	{
		GameObject go = new GameObject(id);
		go.SetActive(false);
		return go.AddComponent<MapNode>();
	}

	[Fact]
	public void GarageCommandsChangeTheServersCopy()
	{
		StartGame();
		StateVehicle idle = StateGarage.Inst.InternalVehicles.Find(v => !v.IsActive());
		StateVehicle driven = StateGarage.Inst.InternalVehicles.Find(v => v.IsActive() && !v.IsHQ());
		string ability = driven.GetEquipedAbility(), weapon = driven.GetEquipedWeapon();
		int premium = StateWallet.Inst.Premium, coins = StateWallet.Inst.Coins, scrap = StateInventory.Inst.GetAmount("res_scrap");
		Assert.True(GameUnequipItemCommand.DoIt(ability, driven.VehicleID, InstallationType.ability));
		Assert.True(GameActivateVehicleCommand.DoIt(driven.VehicleID, false));
		Assert.True(GameActivateVehicleCommand.DoIt(idle.VehicleID, true));
		Assert.True(GameEquipItemCommand.DoIt(weapon, idle.VehicleID, InstallationType.weapon));
		Assert.True(GameExchangeDriverCommand.DoIt(0, "drv_joe"));
		Assert.True(GameRepairVehicleCommand.DoIt(idle.ID, 0, 5));
		Assert.True(GameSellItemCommand.DoIt("res_scrap", 2));
		Settle();
		Assert.True(StateGarage.Inst.FindByID(idle.VehicleID).IsActive());
		Assert.False(StateGarage.Inst.FindByID(driven.VehicleID).IsActive());
		Assert.Equal("", StateGarage.Inst.FindByID(driven.VehicleID).GetEquipedAbility() ?? "");
		Assert.Equal(weapon, StateGarage.Inst.FindByID(idle.VehicleID).GetEquipedWeapon());
		Assert.Equal("drv_joe", StateConvoy.Inst.Drivers[0].DriverID);
		Assert.Equal(premium - 5, StateWallet.Inst.Premium);
		Assert.Equal(coins + 2 * StateMarket.Inst.FindNode(StateConvoy.Inst.CurrentNode).GetMarketInfo("res_scrap").BuyingPrice, StateWallet.Inst.Coins);
		Assert.Equal(scrap - 2, StateInventory.Inst.GetAmount("res_scrap"));
	}

	[Fact]
	public void ProductionAndCraftingCommandsChangeTheServersCopy()
	{
		StartGame();
		Assert.True(GameHackSummonResources.DoIt(10));
		Settle();
		Assert.True(GameStartRecipeCommand.DoIt("rc_mg_2", 0));
		Settle();
		Assert.True(GameCollectRecipeCommand.DoIt("rc_mg_2", 5));
		Settle();
		Assert.Equal(1, StateInventory.Inst.GetAmount("wpn_mg.2"));
		Assert.Equal(0, StateInventory.Inst.GetAmount("wpn_mg.1"));
		Assert.Empty(StateCrafting.Inst.Recipes);
		Move(5, "n_city_a", "n_road_1");
		StatePOI production = StatePointsOfInterest.Inst.FindByNode("n_road_1");
		int scrap = StateInventory.Inst.GetAmount("res_scrap");
		Assert.True(GameCollectProdcutionByUid.DoIt(production.UID, 3, 0));
		Settle();
		Assert.Equal(scrap + 3, StateInventory.Inst.GetAmount("res_scrap"));
		Assert.True(GameUpgradeProductionByUid.DoIt(production.UID, ConfigManager.Instance.ConfigData.GetProduction(production.ProductionID, 1, true).GetCostItems()[0], 0));
		Settle();
		Assert.Equal(2, StatePointsOfInterest.Inst.FindByUID(production.UID).Level);
		Move(10, "n_road_1", "n_city_a", "n_shelter_1");
		int coins = StateWallet.Inst.Coins;
		Assert.True(GameCollectTreasure.DoIt());
		Settle();
		Assert.True(StateWallet.Inst.Coins > coins);
		Assert.Null(StatePointsOfInterest.Inst.FindByNode("n_shelter_1"));
	}

	[Fact]
	public void BattlesAreStartedAndFinished()
	{
		StartGame();
		int fuel = StateConvoy.Inst.Fuel, coins = StateWallet.Inst.Coins;
		Move(10, "n_city_a", "n_road_1", "n_ambush_1");
		Assert.Equal(fuel - 10, StateConvoy.Inst.Fuel);
		StatePOI ambush = StatePointsOfInterest.Inst.FindFirstEnemy("n_ambush_1");
		Assert.True(GameStartBattleCommand.DoIt(ambush.UID, true));
		Settle();
		Assert.NotNull(SingletonMonoPersistent<GameApplication>.Instance.MapSetup);
		CombatMain.CombatResult won = new CombatMain.CombatResult();
		Assert.True(GameFinishBattleCommand.DoIt(won, new List<string>(), 0, 0));
		Settle();
		Assert.Null(StatePointsOfInterest.Inst.FindFirstEnemy("n_ambush_1"));
		Assert.True(StateWallet.Inst.Coins > coins);
		Assert.True(GameHackSpawnPVEBattle.DoIt("n_ambush_1"));
		Settle();
		Assert.NotNull(StatePointsOfInterest.Inst.FindFirstEnemy("n_ambush_1"));
		Assert.Contains("ach_first_win", StateData.Inst.CollectedAchievements); // on the answer after the win
	}

	[Fact]
	public void ABattleIsBailedFromTheMap()
	{
		Assert.True(BootToMap());
		Assert.False(GameBailBattleCommand.DoIt("poi_none", "n_city_a")); // no enemy there
		StatePOI ambush = StatePointsOfInterest.Inst.FindFirstEnemy("n_ambush_1");
		Assert.True(GameBailBattleCommand.DoIt(ambush.UID, "n_ambush_1"));
		Assert.False(MapConvoy.Instance.IsMoving);
		Settle();
		Assert.Contains("[Log] Analytics: BailBattle n_ambush_1, " + ambush.BattleID + ", 0", EngineHost.LogLines);
		Assert.True(GameScenes.MapUp);
	}

	[Fact]
	public void MissionAndAchievementCommandsChangeTheServersCopy()
	{
		StartGame();
		StateMission mission = StateData.Inst.Missions[0];
		int tasks = ConfigData.Inst.GetMission(mission.MissionID).GetNumTasks();
		for (int i = 0; i < tasks; i++)
			Assert.True(GameCompleteMissionTaskCommand.DoIt(mission.UID));
		Settle();
		Assert.True(StateData.Inst.Missions[0].IsCompleted);
		int coins = StateWallet.Inst.Coins;
		Assert.True(GameCollectMissionRewardCommand.DoIt(mission.UID));
		Settle();
		Assert.Empty(StateData.Inst.Missions);
		Assert.True(StateWallet.Inst.Coins > coins);
		int premium = StateWallet.Inst.Premium;
		Assert.True(GameSpawnDailyMissionForPremium.DoIt(MissionType.dailyTrade));
		Assert.True(GameCollectAchievementRewardCommand.DoIt("ach_first_win"));
		Settle();
		Assert.Single(StateData.Inst.Missions);
		Assert.Contains("ach_first_win", StateData.Inst.CollectedAchievements);
		Assert.Equal(premium - (int)ConfigConsts.Inst.PremiumCostForDaily + ConfigData.Inst.GetAchievement("ach_first_win").Reward, StateWallet.Inst.Premium);
	}

	[Theory]
	[InlineData(true)] // at the trade's shelter, the scrap sold before
	[InlineData(false)] // with the scrap, still in the city
	public void AnAidDeliveryIsRefusedWithoutItsItemsOrAwayFromItsShelter(bool sold)
	{
		StartGame();
		if (sold)
		{
			Assert.True(GameSellItemCommand.DoIt("res_scrap", 5));
			Settle();
			Move(5, "n_city_a", "n_road_1");
		}
		Assert.True(GameSpawnDailyMissionForPremium.DoIt(MissionType.dailyTrade));
		Settle();
		Assert.True(GameCompleteMissionTaskCommand.DoIt(StateData.Inst.Missions.Single(m => m.MissionType == MissionType.dailyTrade).UID));
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "ResetConnection", 20f));
	}

	[Fact]
	public void PlayerCommandsChangeTheServersCopyButBuyNothingUnpaid()
	{
		StartGame();
		Move(5, "n_city_a", "n_road_1");
		int premium = StateWallet.Inst.Premium;
		Assert.True(GameUsePremiumForFuelCommand.DoIt());
		Assert.True(GameSetNameCommand.DoIt("Rusty"));
		StateData.Inst.CompletedTutorials = "map_intro";
		Assert.True(GameSaveTutorialStateCommand.DoIt());
		Assert.True(GameVerifyIAP.DoIt("receipt", "premium_small", "order1", "EUR", 1.99));
		Assert.True(GameClaimRewardForWatchingAd.DoIt(MissionType.dailyFight));
		Settle();
		Assert.Equal(ConfigConsts.Inst.MaxFuel, StateConvoy.Inst.Fuel);
		Assert.Equal(premium - 3, StateWallet.Inst.Premium); // 5 fuel at 0.5 premium each, and no purchase nor ad reward
		Assert.Equal("Rusty", StateData.Inst.Name);
		Assert.Equal("map_intro", StateData.Inst.CompletedTutorials);
	}

	[Fact]
	public void StartUpGetsAndMarkingSeenFillTheState()
	{
		StartGame();
		Assert.NotEmpty(StateManager.Instance.Messages.Entries);
		Assert.NotEmpty(StateManager.Instance.BattleResults.Entries);
		Assert.NotEmpty(StateManager.Instance.Leaderboard.Entries);
		Assert.NotNull(StateMarket.Inst.FindNode("n_city_a"));
		Assert.NotNull(ConfigMap.Inst.GetNode("n_city_b"));
		Assert.True(GameMarkMessagesSeen.DoIt(StateManager.Instance.Messages.Entries.Select(m => m.UID).ToList()));
		Assert.True(GameMarkBattleResultsSeen.DoIt(StateManager.Instance.BattleResults.Entries.Select(m => m.UID).ToList()));
		Assert.True(GameGetMessagesCommand.DoIt());
		Assert.True(GameGetBattleResultsCommand.DoIt());
		Settle();
		Assert.Empty(StateManager.Instance.Messages.Entries);
		Assert.Empty(StateManager.Instance.BattleResults.Entries);
	}

	[Fact]
	public void EchoFlushAndHacksAreAnswered()
	{
		StartGame();
		int coins = StateWallet.Inst.Coins, premium = StateWallet.Inst.Premium, xp = StateData.Inst.XP;
		Assert.True(GameEchoCommand.DoIt("hello server"));
		Assert.True(GameFlushCommand.DoIt());
		Assert.True(GameHackSetCommandDelay.DoIt(0));
		Assert.True(GameHackFastForward.DoIt(60));
		Assert.True(GameHackGainCoins.DoIt(100));
		Assert.True(GameHackGainPremium.DoIt(10));
		Assert.True(GameHackGainXP.DoIt(5));
		Assert.True(GameHackForceTreasure.DoIt());
		Assert.True(GameHackForceAmbush.DoIt());
		Assert.True(GameHackSpawnPVPBattle.DoIt("player1"));
		Settle();
		Assert.Contains("[Log] hello server", EngineHost.LogLines);
		Assert.Equal(coins + 100, StateWallet.Inst.Coins);
		Assert.Equal(premium + 10, StateWallet.Inst.Premium);
		Assert.Equal(xp + 5, StateData.Inst.XP);
		Assert.Null(StatePointsOfInterest.Inst.FindByNode(StateConvoy.Inst.CurrentNode)); // a city shows no treasure: it went to the nearest ambush node
		Assert.Equal(2, ((List<StatePOI>)Field(StatePointsOfInterest.Inst, "m_pois")).Count(p => p.NodeID == "n_shelter_1" && p.POIType == POIType.treasure));
	}

	[Fact]
	public void AnErrOrALostServerResetsTheConnection()
	{
		StartGame();
		Assert.True(GameMoveConvoyCommand.DoIt(new List<MapNode> { Node("n_city_a"), Node("n_nowhere") }, 5));
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "ResetConnection", 20f));
		StartGame();
		GameServer.Stop();
		Assert.True(GameEchoCommand.DoIt("anyone there?"));
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "ResetConnection", 20f));
	}
}
