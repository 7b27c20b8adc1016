using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static UnityEngine.EngineHost;

// The camp and the screens it leads to, the level-up popup, player info (leaderboard, battle log), settings and credits.
public class UICampTests : GameTest
{
	static string Text(object o, string name) { return ((Text)Field(o, name)).text; }

	static bool Done() { return RunUntil(() => !GameCommandQueue.Instance.HasCommands()); }

	// the camp on the first driver's slot after the start
	static UICampButtons Camp()
	{
		Assert.True(BootToMap());
		RunFrames(2);
		return OpenCamp();
	}

	// the camp on the first driver's slot, as UIDriverButtons.SelectClicked opens it
	static UICampButtons OpenCamp()
	{
		SingletonMono<UICamp>.Instance.SetSelected(0);
		UIShowHide.AuxChangeLayout("camp");
		RunFrames(2);
		return SingletonMonoUI<UICampButtons>.Instance;
	}

	static void Tap(float x)
	{
		SetMousePosition(new Vector3(x, UnityEngine.Screen.height / 2f));
		PressMouseButton(0);
		RunFrames(3);
		ReleaseMouseButton(0);
		RunFrames(30);
	}

	[Fact]
	public void CampShowsTheDrivenTruckAndATapPicksTheNextSlotWhoseEmptyAbilityButtonDoesNothing()
	{
		UICampButtons camp = Camp();
		Assert.Equal("Truck", Text(camp, "m_vehicleNameText"));
		Assert.Equal("Anna", Text(camp, "m_driverName"));
		Assert.Equal("Accuracy +10%", Text(camp, "m_driverStat"));
		Assert.Single(camp.Healthbars.GetComponentsInChildren<UICampHealthbar>()); // the commander's truck has none
		Assert.Equal("2", SingletonMono<UICamp>.Instance.IndicatorsContainer.GetComponentInChildren<UICampVehicleLevel>().Level.text); // the third slot opens at level 2
		Tap(UnityEngine.Screen.width * 0.9f);
		Assert.False(((GameObject)Field(camp, "m_vehicleName")).activeSelf);
		camp.AbilityClicked();
		Assert.Equal("camp", UIShowHide.CurrentLayout);
		Tap(UnityEngine.Screen.width * 0.1f);
		Assert.Equal("Truck", Text(camp, "m_vehicleNameText"));
	}

	[Fact]
	public void GarageAbilityFromTheCampEquipsTheAbilityOnTheTruck()
	{
		UICampButtons camp = Camp();
		GameUnequipItemCommand.DoIt("abi_selfrepair.1", "veh_truck.1", InstallationType.ability);
		Assert.True(Done());
		camp.AbilityClicked();
		Assert.Equal("garageAbility", UIShowHide.CurrentLayout);
		UIGarageItemPanel panel = SingletonMono<UIMap>.Instance.GetComponentInChildren<UIGarageAbilityLayout>().GetComponentInChildren<UIGarageItemPanel>();
		Assert.Equal("Self Repair", Text(panel, "m_text"));
		panel.SelectClicked();
		Assert.Equal("camp", UIShowHide.CurrentLayout);
		Assert.True(Done());
		Assert.Equal("abi_selfrepair.1", StateGarage.Inst.FindByID("veh_truck.1").GetEquipedAbility());
	}

	[Fact]
	public void GarageFromTheCampListsTheConvoysVehiclesAndPutsTheChosenOneUnderTheDriver()
	{
		UICampButtons camp = Camp();
		Assert.True(Done());
		camp.VehicleClicked();
		Assert.Equal("garage", UIShowHide.CurrentLayout);
		UIGarageVehiclePanel[] panels = SingletonMono<UIMap>.Instance.GetComponentInChildren<UIVehicleScrollContent>().GetComponentsInChildren<UIGarageVehiclePanel>();
		Assert.Equal(new[] { "Truck", "Buggy" }, panels.Select(p => Text(p, "m_nameText")));
		panels[0].ChooseClicked(); // the one she drives: nothing to send
		Assert.False(GameCommandQueue.Instance.HasCommands());
		camp.VehicleClicked();
		panels[1].ChooseClicked();
		Assert.True(Done());
		Assert.Equal("veh_start_buggy", StateConvoy.Inst.Drivers[1].IDVehicle);
		RunFrames(30);
		Assert.Equal("Buggy", Text(camp, "m_vehicleNameText"));
	}

	// the truck's (the first slot's) and the buggy's (put under the same driver) weapon and ability screens: each weapon and ability
	// of the vehicle's size shows with the recipe that builds or upgrades it; the weapon's next level is locked, its label shows the level
	[Theory]
	[InlineData(0, "rc_cannon_2 rc_scattermines", "rc_selfrepair_2", "4")]
	[InlineData(1, "rc_mg_2", "rc_turbo", "2")]
	public void WeaponAndAbilityScreensShowEachItemTheVehicleCanEquipWithItsRecipe(int garagePanel, string weapons, string abilities, string unlockLevel)
	{
		UICampButtons camp = Camp();
		camp.VehicleClicked();
		SingletonMono<UIMap>.Instance.GetComponentInChildren<UIVehicleScrollContent>().GetComponentsInChildren<UIGarageVehiclePanel>()[garagePanel].ChooseClicked();
		Assert.True(Done());
		RunFrames(30);
		ConfigVehicle vehicle = ConfigData.Inst.GetVehicle(StateGarage.Inst.FindByUID(StateConvoy.Inst.Drivers[1].IDVehicle).VehicleID);
		camp.WeaponClicked();
		Assert.Equal("garageWeapon", UIShowHide.CurrentLayout);
		UIGarageItemPanel panel = SingletonMono<UIMap>.Instance.GetComponentInChildren<UIGarageWeaponLayout>().GetComponentInChildren<UIGarageItemPanel>();
		Assert.Equal(unlockLevel, Text(panel, "m_nextUpgradeText"));
		Assert.Equal(weapons, Recipes(panel, InstallationType.weapon, ConfigData.Inst.Weapons.Values.Where(w => w.Size == vehicle.Size).Select(w => w.ID)));
		UIShowHide.AuxChangeLayout("back");
		camp.AbilityClicked();
		Assert.Equal("garageAbility", UIShowHide.CurrentLayout);
		panel = SingletonMono<UIMap>.Instance.GetComponentInChildren<UIGarageAbilityLayout>().GetComponentInChildren<UIGarageItemPanel>();
		Assert.Equal(abilities, Recipes(panel, InstallationType.ability, ConfigData.Inst.Abilities.Values.Where(a => a.Size == vehicle.Size).Select(a => a.ID)));
		AssertLogClean();
	}

	// an upgrade started in the workshop and finished there with premium (at level 7, past the camp's tutorials), then the camp's screen
	// for it: the item at its top level shows with its description and stats and no upgrade figure, as no recipe leads above it, and is chosen
	[Theory]
	[InlineData(0, "veh_truck.", "rc_selfrepair_2", "abi_selfrepair.2")]
	[InlineData(1, "veh_buggy.", "rc_mg_2", "wpn_mg.2")]
	public void AnItemAtItsTopLevelShowsWithoutAnUpgradeAndIsChosen(int garagePanel, string vehicle, string recipe, string item)
	{
		LevelUp(2100);
		SingletonMono<UIMap>.Instance.GetComponentInChildren<UILevelupPopup>().CloseClicked();
		UICampButtons camp = OpenCamp();
		camp.VehicleClicked();
		SingletonMono<UIMap>.Instance.GetComponentInChildren<UIVehicleScrollContent>().GetComponentsInChildren<UIGarageVehiclePanel>()[garagePanel].ChooseClicked();
		GameHackSummonResources.DoIt(10);
		Assert.True(Done());
		UIShowHide.AuxChangeLayout("workshop");
		UIWorkshopPanel workshop = SingletonMono<UIMap>.Instance.GetComponentInChildren<UIWorkshopLayout>().GetComponentsInChildren<UIWorkshopPanel>().Single(p => (string)Field(p, "m_vehicleBaseID") == vehicle);
		bool ability = ConfigData.Inst.IsAnAbility(item);
		if (ability) workshop.AbilityClicked(); else workshop.WeaponClicked();
		Assert.Equal(recipe, Field(workshop, "m_recipeID"));
		workshop.ConfirmClicked();
		Assert.True(RunUntil(() => StateCrafting.Inst.Recipes.Count == 1 && !StateCrafting.Inst.Recipes[0].UID.StartsWith(GameStartRecipeCommand.HackPrefix)));
		workshop.GetNowClicked();
		SingletonMono<UIMap>.Instance.GetComponentInChildren<UIUsePremiumPopup>().BuyClicked();
		Assert.True(RunUntil(() => UIShowHide.CurrentLayout == "collectPopUp"));
		SingletonMonoUI<UICollectPopup>.Instance.CloseClicked();
		Assert.True(Done());
		OpenCamp();
		if (ability) camp.AbilityClicked(); else camp.WeaponClicked();
		RunFrames(2);
		UIGarageItemPanel panel = SingletonMono<UIMap>.Instance.GetComponentInChildren<UIGarageItemPanel>();
		Assert.Equal(LS.Get(ConfigData.Inst.GetItem(item).Text), Text(panel, "m_text"));
		Assert.Equal(LS.Get(ConfigData.Inst.GetItem(item).Description), Text(panel, "m_desc"));
		Assert.True(((GameObject)Field(panel, ability ? "m_energyCosts" : "m_statsGroup")).activeSelf);
		Assert.Equal(ability ? "" : ((int)ConfigData.Inst.GetWeapon(item).HitForce).ToString(), Text(panel, "m_dmgText"));
		Assert.False(((UIStatUpgradeItem[])Field(panel, "m_statUpgradeItem"))[0].gameObject.activeSelf);
		AssertLogClean();
		panel.SelectClicked();
		Assert.Equal("camp", UIShowHide.CurrentLayout);
		Assert.True(Done());
		StateVehicle equipped = StateGarage.Inst.FindByID(UIGarageVehiclePanel.SelectedVehicleID);
		Assert.Equal(item, ability ? equipped.GetEquipedAbility() : equipped.GetEquipedWeapon());
	}

	// the panel shown for each item's first level, as the screen shows its top one: the recipe it reads
	static string Recipes(UIGarageItemPanel panel, InstallationType type, System.Collections.Generic.IEnumerable<string> ids)
	{
		return string.Join(" ", ids.Where(id => id.EndsWith(".1")).Select(id => { panel.Init(type, ConfigItem.ParseBaseID(id)); return (string)Field(panel, "m_recipeID"); }));
	}

	// a level by experience, named so that no name popup comes first
	static void LevelUp(int xp = 100)
	{
		Assert.True(BootToMap());
		RunFrames(2);
		GameSetNameCommand.DoIt("Ace" + System.Guid.NewGuid().ToString("N").Substring(0, 6));
		GameHackGainXP.DoIt(xp);
		Assert.True(RunUntil(() => UIShowHide.CurrentLayout == "levelupPopUp"));
	}

	// the Driver button opens the driver popup only above the third vehicle's level (6): level 6 by 1500 XP, level 7 by 2100
	[Theory]
	[InlineData(1500, "camp")]
	[InlineData(2100, "driverPopup")]
	public void DriverButtonOpensTheDriverPopupAboveTheThirdVehiclesLevel(int xp, string layout)
	{
		LevelUp(xp);
		SingletonMono<UIMap>.Instance.GetComponentInChildren<UILevelupPopup>().CloseClicked();
		OpenCamp().DriverClicked();
		Assert.Equal(layout, UIShowHide.CurrentLayout);
		if (layout == "driverPopup")
			Assert.Equal(new[] { "Max Speed +10%", "Anna Accuracy +10%", "Joe Armor +5" }, SingletonMono<UIMap>.Instance.GetComponentInChildren<UIDriverPopup>().GetComponentsInChildren<UIDriver>().Select(d => d.Name.text + " " + d.Stat.text));
	}

	[Fact]
	public void LevelUpPopupListsWhatTheNewLevelBrings()
	{
		LevelUp();
		UILevelupPopup popup = SingletonMono<UIMap>.Instance.GetComponentInChildren<UILevelupPopup>();
		Assert.Equal(new[] { "Joe", "Self Repair" }, popup.GetComponentsInChildren<UILevelUpItem>().Select(i => Text(i, "m_name")));
		Assert.Equal("2", Text(SingletonMono<UIMap>.Instance.GetComponentInChildren<UIXPLevelsPanel>(), "m_levelText"));
		popup.CloseClicked();
		Assert.Equal("map", UIShowHide.CurrentLayout);
	}

	[Fact]
	public void PlayerInfoListsTheLeaderboardAndFromLevelTwoTheBattleLogWhichItMarksSeen()
	{
		LevelUp();
		UIShowHide.AuxChangeLayout("back");
		SingletonMono<UIMap>.Instance.GetComponentInChildren<UIXPLevelsPanel>().XPClicked();
		UIPlayerInfo info = SingletonMono<UIMap>.Instance.GetComponentInChildren<UIPlayerInfo>();
		Assert.True(Done());
		info.LeaderboardTabClicked();
		RunFrames(2);
		Assert.Equal(new[] { "Mad Rita", "Grease", "Dusty" }, info.GetComponentsInChildren<UILeaderboardEntry>().Select(e => e.Name.text));
		info.BattleLogTabClicked();
		Assert.Equal(new[] { "Mad Rita", "Grease" }, info.GetComponentsInChildren<UIBattleLogEntry>().Select(e => e.Name.text));
		info.CloseClicked();
		Assert.True(Done());
		Assert.Empty(StateManager.Instance.BattleResults.Entries);
	}

	[Fact]
	public void BattleLogBeforeLevelTwoSaysItIsComingSoon()
	{
		UIPlayerInfo info = Screen<UIPlayerInfo>("playerInfo");
		info.BattleLogTabClicked();
		Assert.Empty(info.GetComponentsInChildren<UIBattleLogEntry>());
		Assert.Contains("battleLogText", info.Layers);
	}

	[Fact]
	public void SettingsSaveTheMusicVolumeRefuseAnUnknownLanguageAndResetForAKnownOne()
	{
		UISettingsLayout settings = Screen<UISettingsLayout>("settings");
		((Slider)Field(settings, "m_musicSlider")).value = 0.25f;
		settings.OnMusicValueChanged();
		Assert.Equal(0.25f, PlayerPrefs.GetFloat("volume.music"));
		settings.LanguageSelected("Klingon");
		Assert.Equal("settings", UIShowHide.CurrentLayout);
		settings.LanguageSelected("German");
		Assert.Equal("German", StateManager.Instance.Settings.Language);
		Assert.True(RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "ResetConnection"));
	}

	[Fact]
	public void CreditsCloseOnTheBackKey()
	{
		Screen<UICreditsLayout>("credits");
		PressKey(KeyCode.Escape);
		RunFrames(1);
		Assert.Equal("map", UIShowHide.CurrentLayout);
	}
}
