using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static UnityEngine.EngineHost;

// Screens of the map that the start reaches, each opened the way its button opens it, on the served configs and a new player's state.
public class UITests : GameTest
{
	[Fact]
	public void PlayerNameRefusesAnEmptyNameAndSendsAGivenOne()
	{
		UIPlayerNameLayout screen = Screen<UIPlayerNameLayout>("playerName");
		InputField name = (InputField)Field(screen, "m_playerName");
		name.text = "   ";
		screen.ContinueClicked();
		Assert.False(((GameObject)Field(screen, "m_confirmationContainer")).activeSelf);
		string given = "Rusty" + DataPath.Substring(DataPath.Length - 6);
		name.text = " " + given + " ";
		screen.ContinueClicked();
		Assert.Equal(given, ((Text)Field(screen, "m_confirmationName")).text);
		screen.ConfirmClicked();
		Assert.True(((GameObject)Field(screen, "m_waitContainer")).activeSelf);
		Assert.True(RunUntil(() => StateData.Inst.Name == given, 10));
	}

	[Fact]
	public void WorkshopSendsARecipeShortOfResourcesToTheMissingPopupStartsOneAndCollectsItWhenDone()
	{
		UIWorkshopPanel[] panels = Screen<UIWorkshopLayout>("workshop").GetComponentsInChildren<UIWorkshopPanel>();
		Assert.True(panels.Length > 1);
		Assert.Equal(panels.Length, panels.Select(p => ((Text)Field(p, "m_nameText")).text).Distinct().Count());
		UIWorkshopPanel buggy = panels.Single(p => (string)Field(p, "m_vehicleBaseID") == "veh_buggy.");
		buggy.AbilityClicked();
		Assert.Equal("rc_turbo", Field(buggy, "m_recipeID"));
		buggy.MissingResClicked();
		Assert.Equal("missingResourcesPopUp", UIShowHide.CurrentLayout);
		UIShowHide.AuxChangeLayout("back");
		GameHackSummonResources.DoIt(10);
		Assert.True(RunUntil(() => StateInventory.Inst.GetAmount("res_oil") == 12));
		buggy.AbilityClicked();
		buggy.ConfirmClicked();
		Assert.True(RunUntil(() => StateCrafting.Inst.Recipes.Count == 1 && !StateCrafting.Inst.Recipes[0].UID.StartsWith(GameStartRecipeCommand.HackPrefix)));
		Assert.Equal(9, StateInventory.Inst.GetAmount("res_oil"));
		GameHackFastForward.DoIt(100);
		Assert.True(RunUntil(() => UIShowHide.CurrentLayout == "collectPopUp"));
		SingletonMonoUI<UICollectPopup>.Instance.CloseClicked();
		Assert.True(RunUntil(() => !GameCommandQueue.Instance.HasCommands()));
		Assert.Empty(StateCrafting.Inst.Recipes);
		Assert.Equal(1, StateInventory.Inst.GetAmount("abi_turbo.1"));
		Assert.Equal("abi_turbo.1", StateGarage.Inst.FindByID("veh_buggy.1").GetEquipedAbility());
	}

	[Fact]
	public void OutOfFuelOpenedByAMoveShortOfFuelRefusesWithoutPremiumAndFillsUpForPremium()
	{
		Assert.True(BootToMap());
		RunFrames(5);
		MapNodeManager nodes = MapNodeManager.Instance;
		int cost;
		List<MapNode> road = nodes.GetPath(nodes.FindNode("n_city_a"), nodes.FindNode("n_road_1"), out cost);
		Assert.True(MapConvoy.Instance.StartMove(road, cost)); // as MapInput does on a drag
		MapConvoy.Instance.SetRoute(road, cost);
		Assert.True(RunUntil(() => !MapConvoy.Instance.IsMoving && !GameCommandQueue.Instance.HasCommands(), 10));
		Assert.Equal(95, StateConvoy.Inst.Fuel);
		Assert.False(MapConvoy.Instance.StartMove(nodes.GetPath(nodes.FindNode("n_road_1"), nodes.FindNode("n_city_a"), out cost), 96));
		Assert.Equal("outOfFuel", UIShowHide.CurrentLayout);
		UIOutOfFuelPopup screen = SingletonMono<UIMap>.Instance.GetComponentInChildren<UIOutOfFuelPopup>();
		StateWallet.Inst.Premium = 2;
		screen.BuyClicked();
		Assert.Equal("outOfPremium", UIShowHide.CurrentLayout);
		Assert.Equal(95, StateConvoy.Inst.Fuel);
		StateWallet.Inst.Premium = 50;
		PressKey(KeyCode.Escape); // the out-of-premium popup goes back
		Frame();
		ReleaseKey(KeyCode.Escape);
		Assert.Equal("outOfFuel", UIShowHide.CurrentLayout);
		screen.BuyClicked();
		Assert.Equal(47, StateWallet.Inst.Premium);
		Assert.True(RunUntil(() => !MapConvoy.Instance.IsMoving && !GameCommandQueue.Instance.HasCommands(), 10));
		Assert.Equal("n_city_a", StateConvoy.Inst.CurrentNode);
		Assert.Equal(95, StateConvoy.Inst.Fuel);
		Assert.Equal(47, StateWallet.Inst.Premium);
	}

	[Fact]
	public void PremiumShopListsTheStoreProducts()
	{
		UIPremiumShopPanel[] panels = Screen<UIPremiumShopScreen>("premiumShopScreen").GetComponentsInChildren<UIPremiumShopPanel>();
		Assert.Equal(ConfigData.Inst.StoreProducts.Count, panels.Length);
		Assert.True(panels.Length > 1);
		Assert.Equal(ConfigData.Inst.StoreProducts.Values.Select(p => p.GetPremium().ToString()).OrderBy(x => x), panels.Select(p => ((Text)Field(p, "m_premium")).text).OrderBy(x => x));
	}

	[Fact]
	public void GarageWeaponEquipsTheChosenWeaponOnTheVehicle()
	{
		Assert.True(BootToMap());
		RunFrames(2);
		GameUnequipItemCommand.DoIt("wpn_mg.1", "veh_buggy.1", InstallationType.weapon);
		Assert.True(RunUntil(() => !GameCommandQueue.Instance.HasCommands()));
		Assert.True(string.IsNullOrEmpty(StateGarage.Inst.FindByID("veh_buggy.1").GetEquipedWeapon()));
		SingletonMonoUI<UIGarageLayout>.Instance.Mode = UIGarageLayout.GarageMode.SelectVehicle; // as UICampButtons.WeaponClicked does
		UIGarageVehiclePanel.SelectedVehicleID = "veh_buggy.1";
		UIShowHide.AuxChangeLayout("garageWeapon", true);
		UIGarageItemPanel panel = SingletonMono<UIMap>.Instance.GetComponentInChildren<UIGarageWeaponLayout>().GetComponentInChildren<UIGarageItemPanel>();
		panel.SelectClicked();
		Assert.True(GameCommandQueue.Instance.HasCommands());
		Assert.True(RunUntil(() => !GameCommandQueue.Instance.HasCommands()));
		Assert.Equal("wpn_mg.1", StateGarage.Inst.FindByID("veh_buggy.1").GetEquipedWeapon());
	}

	[Fact]
	public void MissionRewardPopupCollectsACompletedMissionsReward()
	{
		Assert.True(BootToMap());
		RunFrames(2);
		GameSetNameCommand.DoIt("Ace" + DataPath.Substring(DataPath.Length - 6)); // else level 2 asks for one
		GameHackGainXP.DoIt(100); // a new player's mission is collected at once; from level 2 the popup shows it
		Assert.True(RunUntil(() => StateData.Inst.Level == 2));
		RunFrames(2);
		if (UIShowHide.CurrentLayout == "levelupPopUp") UIShowHide.AuxChangeLayout("back");
		GameCompleteMissionTaskCommand.DoIt("mission_start");
		GameCompleteMissionTaskCommand.DoIt("mission_start");
		Assert.True(RunUntil(() => UIShowHide.CurrentLayout == "missionRewardPopUp"));
		int coins = StateWallet.Inst.Coins;
		UIRewardPopup popup = SingletonMono<UIMap>.Instance.GetComponentInChildren<UIRewardPopup>();
		Assert.Equal(2, popup.GetComponentsInChildren<UIRewardItem>().Length);
		popup.ConfirmClicked();
		Assert.True(RunUntil(() => !GameCommandQueue.Instance.HasCommands()));
		Assert.Empty(StateData.Inst.Missions);
		Assert.Equal(coins + 300, StateWallet.Inst.Coins);
	}

	[Fact]
	public void PremiumRepairRefusesWithoutPremiumAndRepairsAVehicleLostInBattle()
	{
		Assert.True(BootToMap());
		RunFrames(2);
		StateVehicle buggy = StateGarage.Inst.FindByID("veh_buggy.1");
		GameFinishBattleCommand.DoIt(new CombatMain.CombatResult { numEnemyVehicles = 1, retreat = true }, new List<string> { buggy.ID }, 0, 0);
		Assert.True(RunUntil(() => !GameCommandQueue.Instance.HasCommands()));
		buggy = StateGarage.Inst.FindByUID(buggy.ID);
		Assert.Equal(0, buggy.TrueHealth);
		UICampButtons camp = SingletonMonoUI<UICampButtons>.Instance;
		camp.Init(new UICamp.CampUnit { stateVehicle = buggy }, false); // as UICamp does on the vehicle's pick
		camp.RepairClicked();
		Assert.Equal("premiumRepairPopUp", UIShowHide.CurrentLayout);
		UIUsePremiumPopup popup = SingletonMono<UIMap>.Instance.GetComponentInChildren<UIUsePremiumPopup>();
		int cost = StateData.SecondsToPremium(buggy.TotalRepairTimeLeft);
		int premium = StateWallet.Inst.Premium;
		Assert.True(cost > 0 && premium >= cost);
		StateWallet.Inst.Premium = cost - 1;
		popup.BuyClicked();
		Assert.Equal("outOfPremium", UIShowHide.CurrentLayout);
		UIShowHide.AuxChangeLayout("back");
		StateWallet.Inst.Premium = premium;
		popup.BuyClicked();
		Assert.Equal(premium - cost, StateWallet.Inst.Premium);
		Assert.True(RunUntil(() => !GameCommandQueue.Instance.HasCommands()));
		Assert.Equal(premium - cost, StateWallet.Inst.Premium);
		Assert.Equal(buggy.MaxHealth, StateGarage.Inst.FindByUID(buggy.ID).TrueHealth);
	}

	[Fact]
	public void DriverPopupPutsTheChosenDriverInTheSlotAndSwapsOneAlreadyInTheConvoy()
	{
		UIDriverPopup popup = Screen<UIDriverPopup>("driverPopup");
		popup.SetSlot(0); // as UICampButtons.DriverClicked does for the unit's slot
		popup.DriverClicked("drv_joe"); // as its UIDriver's button does
		Assert.True(RunUntil(() => !GameCommandQueue.Instance.HasCommands()));
		Assert.Equal(new[] { "drv_joe", "drv_anna" }, StateConvoy.Inst.Drivers.Select(d => d.DriverID));
		UIShowHide.AuxChangeLayout("driverPopup");
		popup.SetSlot(0);
		popup.DriverClicked("drv_anna");
		Assert.True(RunUntil(() => !GameCommandQueue.Instance.HasCommands()));
		Assert.Equal(new[] { "drv_anna", "drv_joe" }, StateConvoy.Inst.Drivers.Select(d => d.DriverID));
	}

	[Fact]
	public void MapHeaderShowsTheWalletFuelAndDriversAndADriversButtonOpensTheCamp()
	{
		Assert.True(BootToMap());
		RunFrames(3);
		UIMap map = SingletonMono<UIMap>.Instance;
		Assert.Equal(StateWallet.Inst.Coins.ToString(), ((Text)Field(map.GetComponentInChildren<UICoinsPanel>(), "m_coinsText")).text);
		Assert.Equal(StateWallet.Inst.Premium.ToString(), ((Text)Field(map.GetComponentInChildren<UICoinsPanel>(), "m_premiumText")).text);
		Assert.Equal(StateConvoy.Inst.Fuel / (float)ConfigConsts.Inst.MaxFuel, ((Image)Field(map.GetComponentInChildren<UIFuelBar>(), "m_bar")).material.GetFloat("_RangeBase"));
		Assert.Equal(new[] { "Anna" }, map.GetComponentsInChildren<UIDriverButton>().Select(b => b.DriverName.text)); // the HQ's driver has no button
		map.GetComponentInChildren<UIDriverButtons>().SelectClicked(0);
		Assert.Equal("camp", UIShowHide.CurrentLayout);
		RunFrames(2);
		Assert.False(map.GetComponentInChildren<UIFuelBar>(true).gameObject.activeSelf); // the header hides the fuel bar off the map
	}
}
