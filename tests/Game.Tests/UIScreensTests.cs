using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static UnityEngine.EngineHost;

// Screens of the map opened from its buttons and nodes: the inventory with its trading and crafting tabs, the battle popup of an enemy node.
public class UIScreensTests : GameTest
{
	// the map for some hundred frames (its vehicles' upgrade checks run), then its screens opened as their buttons open them:
	// every item, recipe, level and text they look up is in the served sheets
	[Fact]
	public void MapAndItsScreensFindEveryConfigRowAndTextTheyRead()
	{
		Assert.True(BootToMap());
		RunFrames(600);
		foreach (string layout in new[] { "outOfFuel", "premiumShopScreen", "missions", "resources", "playerInfo", "workshop", "settings" })
		{
			UIShowHide.AuxChangeLayout(layout);
			RunFrames(5);
			UIShowHide.AuxChangeLayout("map");
		}
		foreach (string node in new[] { "n_city_a", "n_road_1" })
		{
			MapNodeManager.Instance.FindNode(node).ItemClicked();
			RunFrames(5);
			UIShowHide.AuxChangeLayout("map");
		}
		AssertLogClean();
	}

	[Fact]
	public void InventoryListsTheHeldResourcesAndTheCitiesAndGoesToAnOpenCityButNotALockedOne()
	{
		Assert.True(BootToMap());
		RunFrames(2);
		GameHackSummonResources.DoIt(3);
		Assert.True(RunUntil(() => !GameCommandQueue.Instance.HasCommands()));
		UIShowHide.AuxChangeLayout("resources"); // as its map button does
		UIInventoryLayout screen = SingletonMono<UIMap>.Instance.GetComponentInChildren<UIInventoryLayout>();
		RunFrames(3);
		UIInventoryItemRecipe[] items = screen.GetComponentsInChildren<UIInventoryItemRecipe>();
		Assert.Equal(new[] { "Coins=500", "Scrap=8", "Oil=5", "Parts=3", "Part 1=3", "Salt=3" }, items.Take(6).Select(i => i.Description.text + "=" + i.Amount.text));
		Assert.All((Text[])Field(screen, "m_tradingResourceAmount"), t => Assert.Equal("3", t.text));
		screen.CraftingClicked();
		Assert.All(((GameObject)Field(screen, "m_crafting")).GetComponentsInChildren<UICraftingResource>(), c => Assert.Equal("3", c.ResourceAmount.text));
		UIInventoryCity[] cities = screen.GetComponentsInChildren<UIInventoryCity>(true);
		Assert.Equal(new[] { "Dust Town", "Rust City" }, cities.Select(c => c.CityButtonName.text));
		Assert.False(cities[1].CityButton.enabled); // Rust City's zone opens at level 2: its button does nothing
		Assert.True(cities[1].CityLockImage.gameObject.activeSelf);
		cities[0].Clicked();
		Assert.Equal("map", UIShowHide.CurrentLayout);
	}

	[Fact]
	public void BattlePopupOfAnEnemyShelterShowsBothSidesAndOffersTheFightOnlyWhereTheConvoyIs()
	{
		Assert.True(BootToMap());
		RunFrames(2);
		Assert.True(GameHackSpawnPVEBattle.DoIt("n_road_1"));
		Assert.True(RunUntil(() => !GameCommandQueue.Instance.HasCommands()));
		RunFrames(2);
		MapNodeManager.Instance.FindNode("n_road_1").ItemClicked(); // as a tap on the node does
		Assert.Equal("battlePopUp", UIShowHide.CurrentLayout);
		UICityBattlePopup popup = SingletonMono<UIMap>.Instance.GetComponentInChildren<UICityBattlePopup>();
		RunFrames(2);
		Assert.False(((GameObject)Field(popup, "m_fightButton")).activeSelf); // the convoy is not there
		UIShowHide.AuxChangeLayout("back");
		Assert.True(GameMoveConvoyCommand.DoIt(new[] { "n_city_a", "n_road_1" }.Select(n => MapNodeManager.Instance.FindNode(n)).ToList(), 5));
		Assert.True(RunUntil(() => !GameCommandQueue.Instance.HasCommands()));
		MapNodeManager.Instance.FindNode("n_road_1").ItemClicked();
		Assert.Equal("battlePopUp", UIShowHide.CurrentLayout);
		RunFrames(2);
		Assert.True(((GameObject)Field(popup, "m_fightButton")).activeSelf);
		Assert.Equal(2, ((RectTransform)Field(popup, "m_enemiesContainer")).childCount);
		Assert.Equal(1, ((RectTransform)Field(popup, "m_friendliesContainer")).childCount); // the truck: the HQ shows only against an enemy HQ
		popup.FightClicked();
		Assert.Equal("map", UIShowHide.CurrentLayout);
		Assert.True(RunUntil(() => SingletonMono<CombatBuilder>.Created && SingletonMono<CombatBuilder>.Instance.MapBuilt, 30f));
	}
}
