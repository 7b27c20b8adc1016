using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static UnityEngine.EngineHost;

// Battles as the game reaches them: the example's start, the map, an enemy node, the Combat scene, back to the map.
public class CombatTests : GameTest
{
	static CombatUnitManager Units => SingletonMono<CombatUnitManager>.Instance;

	// the example's start to the map, the convoy onto the ambush node, the battle started there (or left at its start popup)
	static UnityEngine.UI.Button StartBattle(bool press = true)
	{
		Assert.True(BootToMap());
		GameObject[] nodes = new[] { "n_city_a", "n_road_1", "n_ambush_1" }.Select(n => new GameObject(n)).ToArray();
		Assert.True(GameMoveConvoyCommand.DoIt(nodes.Select(n => { n.SetActive(false); return n.AddComponent<MapNode>(); }).ToList(), 2));
		Assert.True(GameStartBattleCommand.DoIt(StatePointsOfInterest.Inst.FindFirstEnemy(StateConvoy.Inst.CurrentNode).UID));
		Assert.True(RunUntil(() => SingletonMono<CombatBuilder>.Created && SingletonMono<CombatBuilder>.Instance.MapBuilt, 30f));
		UnityEngine.UI.Button start = null;
		Assert.True(RunUntil(() => (start = UnityEngine.Object.FindObjectOfType<CombatStartPopup>()?.GetComponentInChildren<UnityEngine.UI.Button>()) != null, 10f)); // the start button shows
		if (press)
		{
			start.onClick.Invoke();
		}
		return start;
	}

	[Fact]
	public void WinningEndsTheBattleWithAResultAndGoesBackToTheMap()
	{
		StartBattle();
		CombatMain.sm_tweakableKillAllEnemies.Press();
		Assert.True(RunUntil(() => SingletonMono<CombatMain>.Instance.State == CombatMain.CombatState.Finished && GameCommandQueue.Instance.Empty, 20f, 1f / 30f, false));
		UnityEngine.Object.FindObjectOfType<CombatResultPopup>().ExitClicked();
		Assert.True(RunUntil(() => GameScenes.MapUp, 30f));
		Assert.Null(StatePointsOfInterest.Inst.FindFirstEnemy("n_ambush_1")); // the server took the won battle off the node
	}

	[Fact]
	public void RetreatEndsTheBattleAndGoesBackToTheMap()
	{
		StartBattle();
		SingletonMono<CombatUIController>.Instance.GetComponentInChildren<CombatMenuPopup>(true).RetreatClicked();
		Assert.Equal(CombatMain.CombatState.Finished, SingletonMono<CombatMain>.Instance.State);
		Assert.True(RunUntil(() => GameScenes.MapUp, 30f));
		Assert.NotNull(StatePointsOfInterest.Inst.FindFirstEnemy("n_ambush_1"));
	}

	[Fact]
	public void AnEnemyBuggysMachineGunFiresAtAFriendlyInItsRange()
	{
		StartBattle();
		CombatVehicle buggy = Units.EnemyVehicles.First(e => e.PrimaryWeapon.ConfigWeapon.Type == WeaponType.MG);
		CombatVehicle truck = Units.FriendlyVehicles.First(f => f.ConfigVehicle.Class != VehicleClass.Hq);
		buggy.transform.position = truck.transform.position + truck.transform.forward * 12f; // as its drive brings it
		Assert.True(RunUntil(() => (float)Field(buggy.PrimaryWeapon, "m_ammo") < buggy.PrimaryWeapon.ConfigWeapon.Ammo, 5f, 1f / 30f, false)); // its shots spend ammo
	}

	[Fact]
	public void EscapeWhileTheStartPopupShowsKeepsTheBattlePausedUntilItsStartButton()
	{
		UnityEngine.UI.Button start = StartBattle(false);
		PressKey(KeyCode.Escape);
		Frame();
		ReleaseKey(KeyCode.Escape);
		Frame();
		Assert.True(SingletonMono<CombatUIController>.Instance.Paused && SingletonMono<CombatUIController>.Instance.InitialPauseMode);
		start.onClick.Invoke();
		Assert.True(RunUntil(() => !SingletonMono<CombatUIController>.Instance.Paused && SingletonMono<CombatMain>.Instance.State == CombatMain.CombatState.Ongoing, 5f));
	}

	[Fact]
	public void LosingAllFriendliesEndsTheBattleLostAndGoesBackToTheMap()
	{
		StartBattle();
				CombatMain.sm_tweakableLose.Press();
		Assert.True(RunUntil(() => SingletonMono<CombatMain>.Instance.State == CombatMain.CombatState.Finished && GameCommandQueue.Instance.Empty, 20f, 1f / 30f, false));
		string hq = Units.FriendlyVehicles.First(v => v.ConfigVehicle.Class == VehicleClass.Hq).StateVehicle.ID;
		CombatResultPopup popup = null;
		Assert.True(RunUntil(() => (popup = UnityEngine.Object.FindObjectOfType<CombatResultPopup>()) != null, 10f, 1f / 30f, false));
		popup.ExitClicked();
		Assert.True(RunUntil(() => GameScenes.MapUp, 30f));
		Assert.NotNull(StatePointsOfInterest.Inst.FindFirstEnemy("n_ambush_1")); // a lost battle stays on the node
		Assert.Equal(0, StateData.Inst.Garage.FindByUID(hq).Health); // the server marked the destroyed HQ
	}

	[Fact]
	public void DraggingFromAFriendlyVehicleRoutesItAndItDrivesThere()
	{
		StartBattle();
		CombatVehicle v = Units.FriendlyVehicles.First(u => u.Type == UnitType.Vehicle);
		Vector3 target = v.transform.position.x0z() + v.transform.forward.x0z().normalized * 20f;
		Camera.main.transform.SetPositionAndRotation(v.transform.position.x0z() + new Vector3(0f, 60f, 0f), Quaternion.Euler(90f, 0f, 0f)); // the camera over the vehicle, looking down
		SetMousePosition(Camera.main.WorldToScreenPoint(v.transform.position)); // the finger down on the vehicle, then dragged to the target
		PressMouseButton(0);
		RunFrames(4);
		SetMousePosition(Camera.main.WorldToScreenPoint(target));
		RunFrames(4);
		ReleaseMouseButton(0);
		Frame();
		Assert.Same(v, SingletonMono<CombatInput>.Instance.Selected);
		Assert.True(v.Route.HasRoute);
		Assert.True(v.Route.GetEnd().XZDistance(target) < CombatRoute.SegLength * 2f); // the route runs to the finger's end
		Assert.True(RunUntil(() => v.transform.position.XZDistance(target) < CombatRoute.SegLength * 2f, 20f, 1f / 30f, false)); // and the vehicle drives it there
	}

	[Fact]
	public void TheEnemyAIOrdersItsVehiclesTowardsTheClosestFriendlyAndTheyDriveThere()
	{
		StartBattle();
		CAIDrive[] drives = UnityEngine.Object.FindObjectsOfType<CAIDrive>();
		Assert.NotEmpty(drives);
		Func<Vector3, float> closest = p => Units.FriendlyVehicles.Min(f => f.transform.position.XZDistance(p));
		float[] from = drives.Select(d => closest(d.Vehicle.transform.position)).ToArray();
		Assert.True(RunUntil(() => drives.All(d => d.DrvState == CAIDrive.DriveState.WaitingForPath && closest(d.DrvTarget) < closest(d.Vehicle.transform.position) - 20f), 10f, 1f / 30f, false));
		Assert.True(RunUntil(() => drives.Select((d, i) => closest(d.Vehicle.transform.position) < from[i] - 20f).All(b => b), 20f, 1f / 30f, false)); // each gets a path and drives it
	}

	[Fact]
	public void TheAirStrikeButtonAndATapOnAnEnemySendAPlaneWhoseBombsDamageIt()
	{
		StartBattle();
		CombatVehicle hq = Units.FriendlyVehicles.First(v => v.ConfigAbility?.Type == AbilityType.AirStrike);
		CombatUnit target = Units.EnemyVehicles[0];
		Assert.True(RunUntil(() => hq.CombatVehiclePanel != null && hq.CombatVehiclePanel.IsAbilityAvailable(), 10f));
		hq.CombatVehiclePanel.SendMessage("OnAbilityClick"); // the ability button
		Assert.True(SingletonMono<CombatInput>.Instance.TargetMode);
		RunFrames(60); // the camera moves to the vehicle
		Camera.main.transform.SetPositionAndRotation(target.transform.position.x0z() + new Vector3(0f, 60f, 0f), Quaternion.Euler(90f, 0f, 0f));
		target.TriggerFOWVisible(); // seen by the convoy
		SetMousePosition(Camera.main.WorldToScreenPoint(target.transform.position)); // a tap on the enemy
		PressMouseButton(0);
		Frame();
		ReleaseMouseButton(0);
		RunFrames(2);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<CombatPlane>());
		Assert.True(RunUntil(() => target.Health < CombatDriverStats.GetVehicleHealth(target), 20f, 1f / 30f, false));
	}

	// the enemy AI's artillery strike (shells) and scatter mines: as it uses its ability on a friendly
	[Theory]
	[InlineData(AbilityType.ArtilleryStrike)]
	[InlineData(AbilityType.ScatterMines)]
	public void AnEnemyStrikeHitsTheFriendlyItAimsAtAndNotOneOutsideItsArea(AbilityType ability)
	{
		StartBattle();
		CombatVehicle gun = Units.EnemyVehicles.First(v => v.ConfigAbility?.Type == ability);
		CombatVehicle target = Units.FriendlyVehicles[0], other = Units.FriendlyVehicles[1];
		gun.PrepareAIAbility();
		gun.MapTargetClick(target.transform.position);
		Assert.True(RunUntil(() => target.Health < CombatDriverStats.GetVehicleHealth(target), 10f, 1f / 30f, false));
		Assert.Equal(CombatDriverStats.GetVehicleHealth(other), other.Health);
	}

	[Fact]
	public void AHealAreaOnTheMapHealsTheFriendlyInsideItAndNotOneOutside()
	{
		StartBattle();
		CombatArea area = UnityEngine.Object.FindObjectOfType<CombatArea>();
		CombatVehicle outside = Units.FriendlyVehicles[0], inside = Units.FriendlyVehicles[1];
		Frame(); // the battle is on
		inside.SimpleDamage(50f); // both hit
		outside.SimpleDamage(50f);
		Assert.True(RunUntil(() => inside.Health == CombatDriverStats.GetVehicleHealth(inside), 10f, 1f / 30f, false));
		Assert.Equal(new[] { inside }, area.Units);
		Assert.True(outside.Health < CombatDriverStats.GetVehicleHealth(outside));
	}

	// left alone, a battle from the map plays out: both sides spawn, the enemies drive up and fire, the AI strikes on its own,
	// the convoy's guns make one smoke below half health and destroy it and the other, the server takes the won battle, the map comes back
	[Fact]
	public void ABattleFromTheMapPlaysOutUntilTheAmbushIsDestroyed()
	{
		StartBattle();
		int coins = StateWallet.Inst.Coins;
		CombatVehicle enemy = Units.EnemyVehicles[0];
		ParticleSystem smoke = null;
		Assert.True(RunUntil(() => (smoke = enemy.ParentedEffects.FirstOrDefault()?.GetComponent<ParticleSystem>()) != null && smoke.isPlaying, 60f, 1f / 30f, false));
		Assert.True(enemy.NormalizedHealth < 0.5f && enemy.UnState == CombatUnit.UnitState.Alive);
		Assert.True(RunUntil(() => SingletonMono<CombatMain>.Instance.State == CombatMain.CombatState.Finished && GameCommandQueue.Instance.Empty, 60f, 1f / 30f, false));
		Assert.All(Units.EnemyVehicles, v => Assert.Equal(CombatUnit.UnitState.Killed, v.UnState));
		Assert.Contains(Units.EnemyVehicles, v => v.NumAIAbilitiesAvail == 0); // its artillery or mines
		Assert.Contains(Units.FriendlyVehicles, f => f.Health < CombatDriverStats.GetVehicleHealth(f)); // the enemies fired back
		Assert.True(RunUntil(() => UnityEngine.Object.FindObjectsOfType<CombatRewardItem>().Length > 0, 10f, 1f / 30f, false)); // the result popup's stars, then its rewards
		UnityEngine.Object.FindObjectOfType<CombatResultPopup>().ExitClicked();
		Assert.True(RunUntil(() => GameScenes.MapUp, 30f));
		Assert.Null(StatePointsOfInterest.Inst.FindFirstEnemy("n_ambush_1")); // finishBattle won: the server took the battle off the node
		Assert.True(StateWallet.Inst.Coins > coins); // its rewards
		AssertLogClean();
	}
}
