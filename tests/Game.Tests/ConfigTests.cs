using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;

// The config sheets (as the server serves them), the local cache, the lookups and the street map.
public class ConfigTests : GameTest
{
	public ConfigTests()
	{
		new GameObject("GameApplication").AddComponent<GameApplication>();
		ConfigManager.HardReset();
	}

	// a start: the cache read by ReadLocalConfig, then (write) every served sheet applied as getGameConfig does
	static ConfigData Start(bool write)
	{
		ConfigManager.HardReset();
		ConfigData data = ConfigData.Inst;
		data.ReadLocalConfig();
		while (!data.ReadLocalConfigDone())
		{
			Thread.Sleep(1);
		}
		string dir = Path.Combine(EngineHost.ResourcesPath, "../../stubs/GameServer/Data/config");
		foreach (ConfigData.ConfigSheet sheet in Enum.GetValues(typeof(ConfigData.ConfigSheet)))
		{
			string file = Path.Combine(dir, sheet + ".json");
			if (write && File.Exists(file))
			{
				data.ApplyConfig(JSONArray.Parse(File.ReadAllText(file)), sheet, ConfigData.Mode.Write, false);
				StateManager.Instance.Settings.ConfigSheetHash[(int)sheet] = "hash";
			}
		}
		return data;
	}

	[Fact]
	public void SheetsAppliedAreReadBackFromTheLocalCacheOnTheNextStart()
	{
		Start(true);
		ConfigData data = Start(false);
		Assert.Equal(VehicleClass.Armored, data.GetVehicle("veh_truck.1").Class);
		Assert.Equal(100, data.Consts.MaxFuel);
		Assert.Equal("1", data.Consts.ConfigVersion);
		Assert.Equal("Truck", LS.Get("name_veh_truck.1"));
		Assert.Equal("wpn_cannon.1", data.GetEnemy("en_truck").GetWeapon().ID);
		Assert.Equal(2, data.CombatEnemyTestVehicles.Count);
	}

	[Fact]
	public void ASheetWithoutAHashIsNotReadFromTheCache()
	{
		Start(true);
		StateManager.Instance.Settings.ConfigSheetHash[(int)ConfigData.ConfigSheet.Vehicles] = null;
		ConfigData data = Start(false);
		Assert.Empty(data.Vehicles);
		Assert.NotEmpty(data.Weapons);
	}

	[Fact]
	public void LookupsAnswerForKnownAndMissingIds()
	{
		ConfigData data = Start(true);
		Assert.Equal(100, data.GetPlayerLevel(2).XP);
		Assert.Equal(8, data.GetPlayerLevel(9).Level);
		Assert.Equal(3, data.GetDevicePerfLevel("iPad6,7"));
		Assert.Equal(1, data.GetDevicePerfLevel("unknown model"));
		Assert.True(data.IsAWeapon("wpn_mg.1"));
		Assert.False(data.IsAnAbility("wpn_mg.1"));
		Assert.Equal("hud_icon_class_hq", data.GetVehicle("veh_hq.1").GetVehicleClassIconName());
		Assert.Null(data.FindDriver("no_driver"));
		Assert.Equal(data.GetItem("no_item"), new List<ConfigItem>(data.Items.Values)[0]);
		Assert.Contains("not one(0) config ConfigItem for: no_item", DebugUtils.AssertString);
	}

	[Fact]
	public void StreetMapIsReadIntoNodesAndConnections()
	{
		ConfigManager.Instance.LoadLocalMap();
		ConfigMap map = ConfigMap.Inst;
		Assert.Equal(6, map.AllNodesSlow.Length);
		Assert.Equal(new List<string> { "n_city_a", "n_city_b" }, map.CityNodes);
		Assert.Equal(POIType.ambush, map.GetNode("n_ambush_1").POIType);
		Assert.Equal("c3", map.FindConnection("n_city_b", "n_ambush_1").ID);
	}
}
