using System;
using System.Linq;
using Xunit;
using static UnityEngine.EngineHost;

// The combat test start: the Spreadsheet button loads the combat sheets from the spreadsheet service (the server stand-in) and builds the test battle.
public class SpreadsheetTests : GameTest
{
	[Fact]
	public void TheSpreadsheetButtonBuildsTheBattleOfTheCombatTestSetup()
	{
		Environment.SetEnvironmentVariable("UNITY_WWW_REWRITE", "https://script.google.com/=http://localhost:9000/");
		GameServer.Start();
		GameScenes.Register();
		LoadScene("AppStart");
		Frame();
		GameScenes.Press("Spreadsheet");
		Assert.True(RunUntil(() => SingletonMono<CombatBuilder>.Created && SingletonMono<CombatBuilder>.Instance.MapBuilt, 30f));
		CombatUnitManager units = SingletonMono<CombatUnitManager>.Instance; // the setup's rows: friendly truck and buggy, enemy buggy and truck
		Assert.Equal(new[] { "veh_truck.1", "veh_buggy.1" }, units.FriendlyVehicles.OrderBy(v => v.StateVehicle.FriendlyIdx).Select(v => v.StateVehicle.VehicleID));
		Assert.Equal(new[] { "veh_buggy.1", "veh_truck.1" }, units.EnemyVehicles.OrderBy(v => v.StateVehicle.AIGroupIdx).Select(v => v.StateVehicle.VehicleID));
	}
}
