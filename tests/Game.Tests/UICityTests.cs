using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static UnityEngine.EngineHost;

// Screens of the map reached from its nodes and buttons: the city, production, ambush and confirm popups, and the missions.
public class UICityTests : GameTest
{
	// Boots to the map and clicks `node` as a tap on it does; the screen's `T` that shows
	static T Clicked<T>(string node, string layout) where T : Component
	{
		if (!GameScenes.MapUp) Assert.True(BootToMap());
		RunFrames(2);
		MapNodeManager.Instance.FindNode(node).ItemClicked();
		Assert.Equal(layout, UIShowHide.CurrentLayout);
		T screen = SingletonMono<UIMap>.Instance.GetComponentInChildren<T>();
		Assert.True(RunUntil(() => !GameCommandQueue.Instance.HasCommands()));
		RunFrames(40);
		return screen;
	}

	// Boots to the map and opens `layout` as its button does; the screen's `T`, which the map makes when it first shows
	static T Shown<T>(string layout) where T : Component
	{
		Assert.True(BootToMap());
		RunFrames(2);
		UIShowHide.AuxChangeLayout(layout);
		return SingletonMono<UIMap>.Instance.GetComponentInChildren<T>();
	}

	[Fact]
	public void CityPopupListsTheMarketAndSellsOneAndAllOfAnItemButNoneOfOneNotHeld()
	{
		UICityBattlePopup popup = Clicked<UICityBattlePopup>("n_city_a", "cityPopUp");
		UICitySellHelper sell = (UICitySellHelper)Field(popup, "m_sellPanel");
		Assert.Equal(new[] { true, true, true, false }, sell.Row.Take(4).Select(r => r.activeSelf));
		Assert.Equal(new[] { "20", "12", "8" }, sell.SellPriceText.Take(3).Select(t => t.text));
		Assert.Equal(new[] { "0", "2", "5" }, sell.AmountText.Take(3).Select(t => t.text));
		Assert.Equal(new[] { false, true, true }, sell.SellButton.Take(3).Select(b => b.interactable));
		int coins = StateWallet.Inst.Coins;
		sell.SellClicked(0); // none held: nothing sold
		sell.SellClicked(2);
		sell.SellAllClicked(1);
		Assert.True(RunUntil(() => !GameCommandQueue.Instance.HasCommands()));
		Assert.Equal(coins + 8 + 2 * 12, StateWallet.Inst.Coins);
		Assert.Equal(4, StateInventory.Inst.GetAmount("res_scrap"));
		Assert.Equal(0, StateInventory.Inst.GetAmount("res_oil"));
	}

	[Fact]
	public void SellingTenItemsCompletesTheTraderAchievementOnTheNextAnswer()
	{
		Assert.True(BootToMap());
		GameHackSummonResources.DoIt(10); // 15 scrap
		UICitySellHelper sell = (UICitySellHelper)Field(Clicked<UICityBattlePopup>("n_city_a", "cityPopUp"), "m_sellPanel");
		int premium = StateWallet.Inst.Premium;
		sell.SellAllClicked(2);
		sell.SellClicked(1); // the answer to this one finds the counter at 15
		Assert.True(RunUntil(() => !GameCommandQueue.Instance.HasCommands() && StateData.Inst.CollectedAchievements.Contains("ach_trader")));
		Assert.Equal(premium + ConfigData.Inst.GetAchievement("ach_trader").Reward, StateWallet.Inst.Premium);
	}

	// the convoy moved along `path` as a drag on the map moves it
	static void Move(params string[] path)
	{
		Assert.True(GameMoveConvoyCommand.DoIt(path.Select(n => MapNodeManager.Instance.FindNode(n)).ToList(), 5));
		Assert.True(RunUntil(() => !GameCommandQueue.Instance.HasCommands()));
	}

	[Fact]
	public void ProductionPopupCollectsTheStockAndSendsAnUpgradeShortOfResourcesToTheMissingPopup()
	{
		Assert.True(BootToMap());
		RunFrames(2);
		Move("n_city_a", "n_road_1");
		UIProductionPopup popup = Clicked<UIProductionPopup>("n_road_1", "productionPopUp");
		Assert.Equal("10/10", ((Text)Field(popup, "m_stockAmount")).text);
		Assert.Equal("5", ((Text)Field(popup, "m_youHave")).text);
		Assert.Subset(popup.Layers, new HashSet<string> { "collectButtons", "cantUpgrade" });
		popup.CollectClicked();
		Assert.True(RunUntil(() => !GameCommandQueue.Instance.HasCommands()));
		Assert.Equal(15, StateInventory.Inst.GetAmount("res_scrap"));
		Clicked<UIProductionPopup>("n_road_1", "productionPopUp").MissingResClicked();
		Assert.Equal("productionMissingResourcesPopUp", UIShowHide.CurrentLayout);
		StateWallet.Inst.Premium = 0;
		SingletonMono<UIMap>.Instance.GetComponentInChildren<UIMissingResourcesPopup>().GetNowClicked();
		Assert.Equal("outOfPremium", UIShowHide.CurrentLayout);
		Assert.Equal(1, StatePointsOfInterest.Inst.FindByNode("n_road_1").Level);
		UIShowHide.AuxChangeLayout("back");
		UIShowHide.AuxChangeLayout("back");
		GameHackSummonResources.DoIt(2);
		Assert.True(RunUntil(() => popup.Layers.Contains("canUpgrade")));
		popup.UpgradeClicked();
		Assert.True(RunUntil(() => !GameCommandQueue.Instance.HasCommands()));
		Assert.Equal(2, StatePointsOfInterest.Inst.FindByNode("n_road_1").Level);
		Assert.Equal(0, StateInventory.Inst.GetAmount("res_parts"));
	}

	[Fact]
	public void MissingResourcesGetNowUpgradesTheShelterWithPremiumForTheMissingParts()
	{
		Assert.True(BootToMap());
		RunFrames(2);
		Move("n_city_a", "n_road_1");
		Clicked<UIProductionPopup>("n_road_1", "productionPopUp").MissingResClicked();
		int premium = StateWallet.Inst.Premium, cost = UIProductionPopup.BuildUpgradeMissingRes.GetRequiredPremium();
		Assert.True(cost > 0);
		SingletonMono<UIMap>.Instance.GetComponentInChildren<UIMissingResourcesPopup>().GetNowClicked();
		Assert.True(RunUntil(() => !GameCommandQueue.Instance.HasCommands()));
		RunFrames(30);
		Assert.True(GameScenes.MapUp);
		Assert.Equal(2, StatePointsOfInterest.Inst.FindByNode("n_road_1").Level);
		Assert.Equal(premium - cost, StateWallet.Inst.Premium);
		Assert.Equal(0, StateInventory.Inst.GetAmount("res_parts"));
	}

	[Fact]
	public void AmbushPopupShowsBothSidesAndTheLootAndItsFightButtonStartsTheBattle()
	{
		Assert.True(BootToMap());
		RunFrames(2);
		Move("n_city_a", "n_road_1", "n_ambush_1");
		UICityBattlePopup popup = Clicked<UICityBattlePopup>("n_ambush_1", "ambushPopUp");
		Assert.Equal(2, ((RectTransform)Field(popup, "m_enemiesContainer")).childCount);
		Assert.Equal(1, ((RectTransform)Field(popup, "m_friendliesContainerAmbush")).childCount); // the truck; the HQ stays out of an ambush
		Assert.Equal(new[] { "x150", "x2", "x50" }, ((GameObject)Field(popup, "m_ambushWin")).GetComponentsInChildren<UIRewardItem>().Select(r => r.Text.text));
		popup.FightClicked();
		Assert.Equal("map", UIShowHide.CurrentLayout);
		Assert.True(RunUntil(() => SingletonMono<CombatBuilder>.Created && SingletonMono<CombatBuilder>.Instance.MapBuilt, 30f));
	}

	[Fact]
	public void MissionsListTheStoryMissionAndEmptyDailiesOneBoughtForPremiumButNotWithoutIt()
	{
		UIMissionScrollContent list = Shown<UIMissionsLayout>("missions").GetComponentInChildren<UIMissionScrollContent>();
		UIMissionWelcomeEmptyPanel[] empty = list.GetComponentsInChildren<UIMissionWelcomeEmptyPanel>();
		Assert.Equal(2, empty.Length);
		UIMissionPanel story = list.GetComponentInChildren<UIMissionPanel>();
		Assert.Contains("findOnMap", story.Layers);
		Assert.Equal(new[] { "findOnMap", "story" }, story.Layers.OrderBy(l => l)); // a story mission, not locked
		Assert.Equal(2, ((GameObject)Field(story, "m_tasks")).GetComponentsInChildren<UITaskPanel>().Length);
		Assert.Equal(2, ((GameObject)Field(story, "m_rewards")).GetComponentsInChildren<UIRewardItem>().Length);
		StateWallet.Inst.Premium = 9;
		empty[0].PremiumClicked();
		Assert.Equal("outOfPremium", UIShowHide.CurrentLayout);
		UIShowHide.AuxChangeLayout("back");
		StateWallet.Inst.Premium = 50;
		empty[0].PremiumClicked();
		Assert.True(RunUntil(() => !GameCommandQueue.Instance.HasCommands()));
		Assert.Equal(40, StateWallet.Inst.Premium);
		Assert.Equal(new[] { "ms_first_trip", "ms_daily_trade" }, StateData.Inst.Missions.Select(m => m.MissionID));
		RunFrames(2);
		Assert.Equal(2, list.GetComponentsInChildren<UIMissionPanel>().Length);
		Assert.Contains("daily", list.GetComponentsInChildren<UIMissionPanel>()[0].Layers); // the daily trade's panel comes first, shown as a daily, not locked
		Assert.DoesNotContain("lock", list.GetComponentsInChildren<UIMissionPanel>()[0].Layers);
	}

	[Fact]
	public void MissionWelcomeListsTheMissionsWithoutFindOnMapAndClosesBackToTheMap()
	{
		UIMissionWelcomePopup popup = Shown<UIMissionWelcomePopup>("missionWelcome");
		Assert.Equal(2, popup.GetComponentsInChildren<UIMissionWelcomeEmptyPanel>().Length);
		Assert.DoesNotContain("findOnMap", popup.GetComponentInChildren<UIMissionPanel>().Layers); // the list in the welcome popup leaves it out
		popup.CloseClicked();
		Assert.Equal("map", UIShowHide.CurrentLayout);
	}

	[Fact]
	public void ConfirmAidAtTheShelterOfADailyTradeCompletesItButOnlyWhereTheConvoyIs()
	{
		Assert.True(BootToMap());
		RunFrames(2);
		Assert.True(GameSpawnDailyMissionForPremium.DoIt(MissionType.dailyTrade)); // as its empty panel's premium button does
		Clicked<UIProductionPopup>("n_road_1", "productionPopUp"); // the convoy is not there
		UIShowHide.AuxChangeLayout("back");
		Move("n_city_a", "n_road_1");
		UIConfirmAidMissionPopup popup = Clicked<UIConfirmAidMissionPopup>("n_road_1", "confirmAidPopUp");
		Assert.Single(((GameObject)Field(popup, "m_needsGroup")).GetComponentsInChildren<UIResourceItem>());
		Assert.Equal(new[] { "x10", "x5" }, ((GameObject)Field(popup, "m_rewardGroup")).GetComponentsInChildren<UIRewardItem>().Select(r => r.Text.text));
		popup.ConfirmClicked();
		Assert.Equal("map", UIShowHide.CurrentLayout);
		Assert.True(GameCommandQueue.Instance.HasCommands());
		Assert.True(StateData.Inst.Missions.Single(m => m.MissionType == MissionType.dailyTrade).IsCompleted);
		Assert.True(RunUntil(() => !GameCommandQueue.Instance.HasCommands() && StateData.Inst.Missions.All(m => m.MissionType != MissionType.dailyTrade))); // at level 1 the map collects it once
		RunFrames(30);
		Assert.True(GameScenes.MapUp);
		Assert.False(GameCommandQueue.Instance.HasCommands());
		Assert.Equal(0, StateInventory.Inst.GetAmount("res_scrap")); // the 5 the trade took
	}

	[Fact]
	public void ConfirmCollectFromAnEmptyShelterRefusesWithoutPremiumAndBuysTheNextBatchForIt()
	{
		Assert.True(BootToMap());
		RunFrames(2);
		GameSetNameCommand.DoIt("Ace" + DataPath.Substring(DataPath.Length - 6)); // else level 2 asks for one
		GameHackGainXP.DoIt(100); // the shelter's zone opens at level 2
		Assert.True(RunUntil(() => StateData.Inst.Level == 2 && !GameCommandQueue.Instance.HasCommands()));
		Move("n_city_a", "n_shelter_1"); // a treasure stops the convoy there
		Move("n_shelter_1", "n_city_b", "n_shelter_2");
		UIProductionPopup production = Clicked<UIProductionPopup>("n_shelter_2", "productionPopUp");
		production.CollectClicked();
		Assert.True(RunUntil(() => !GameCommandQueue.Instance.HasCommands()));
		Assert.Equal(8, StateInventory.Inst.GetAmount("rs_prod_craft_1"));
		production = Clicked<UIProductionPopup>("n_shelter_2", "productionPopUp");
		Assert.Contains("getNowButtons", production.Layers);
		production.GetNowClicked();
		Assert.Equal("confirmCollect", UIShowHide.CurrentLayout);
		UIConfirmCollectPopup popup = SingletonMono<UIMap>.Instance.GetComponentInChildren<UIConfirmCollectPopup>();
		RunFrames(1);
		Assert.Contains("wait", popup.Layers);
		int cost = StatePointsOfInterest.Inst.FindByNode("n_shelter_2").GetRequiredPremiumForCollect(), premium = StateWallet.Inst.Premium;
		Assert.True(cost > 0 && premium >= cost);
		StateWallet.Inst.Premium = cost - 1;
		popup.CollectClicked();
		Assert.Equal("outOfPremium", UIShowHide.CurrentLayout);
		UIShowHide.AuxChangeLayout("back");
		StateWallet.Inst.Premium = premium;
		popup.CollectClicked();
		Assert.Equal("map", UIShowHide.CurrentLayout);
		Assert.True(RunUntil(() => !GameCommandQueue.Instance.HasCommands()));
		Assert.Equal(9, StateInventory.Inst.GetAmount("rs_prod_craft_1"));
		Assert.Equal(premium - cost, StateWallet.Inst.Premium);
	}

	[Fact]
	public void TaskCompletedShowsTheMissionWithTheTaskDoneAndGoesBackToTheMap()
	{
		Assert.True(BootToMap());
		RunFrames(2);
		GameSetNameCommand.DoIt("Ace" + DataPath.Substring(DataPath.Length - 6)); // else level 2 asks for one
		GameHackGainXP.DoIt(1000); // the popup shows from level 5
		Assert.True(RunUntil(() => StateData.Inst.Level == 5 && UIShowHide.CurrentLayout == "levelupPopUp"));
		UIShowHide.AuxChangeLayout("back");
		Move("n_city_a", "n_road_1");
		Clicked<UIProductionPopup>("n_road_1", "productionPopUp").CollectClicked(); // the story mission's first task
		Assert.True(RunUntil(() => UIShowHide.CurrentLayout == "taskCompletedPopUp"));
		UITaskPanel[] tasks = SingletonMono<UIMap>.Instance.GetComponentInChildren<UITaskCompletedPopUp>().GetComponentsInChildren<UITaskPanel>();
		Assert.Equal(new[] { "Collect scrap at the road shelter", "Win the ambush" }, tasks.Select(t => t.TaskText.text));
		Assert.True(RunUntil(() => UIShowHide.CurrentLayout == "map"));
		Assert.Equal(1, StateData.Inst.Missions[0].CurrentTask);
	}
}
