using System.Collections.Generic;
using UnityEngine;

// The game's analytics events; with no analytics service here, each event goes to the game's log
public static class AnalyticsHub
{
	public enum ProfileEnum
	{
		SetupClient,
		GetConfigs,
		GetStreetMap,
		NetworkLatency,
		LoadLevelBundle,
		LoadCombatBundle,
		UILayout,
		TimeToPlay
	}

	private static Dictionary<ProfileEnum, float> sm_profileStart = new Dictionary<ProfileEnum, float>();

	public static void Initialize() { LogEvent("Initialize"); }
	public static void LogSession() { LogEvent("Session"); }
	public static void LogNetwork(string state) { LogEvent("Network", state); }
	public static void LogTutorialCompleted(string id) { LogEvent("TutorialCompleted", id); }

	public static void LogBeginProfile(ProfileEnum profile)
	{
		sm_profileStart[profile] = Time.realtimeSinceStartup;
	}

	// logs the seconds since LogBeginProfile of the same profile
	public static void LogEndProfile(ProfileEnum profile, object detail = null)
	{
		float start;
		if (sm_profileStart.TryGetValue(profile, out start))
		{
			sm_profileStart.Remove(profile);
			LogEvent("Profile", profile, Time.realtimeSinceStartup - start, detail);
		}
	}

	public static void LogProfile(ProfileEnum profile, float seconds) { LogEvent("Profile", profile, seconds); }

	public static void LogMove(params object[] args) { LogEvent("Move", args); }
	public static void LogSellItem(params object[] args) { LogEvent("SellItem", args); }
	public static void LogRepairVehicle(params object[] args) { LogEvent("RepairVehicle", args); }
	public static void LogWatchAd(params object[] args) { LogEvent("WatchAd", args); }
	public static void LogUpgradeProduction(params object[] args) { LogEvent("UpgradeProduction", args); }
	public static void LogRequestIAP(params object[] args) { LogEvent("RequestIAP", args); }
	public static void LogVerifyIAP(params object[] args) { LogEvent("VerifyIAP", args); }
	public static void LogFakeIAP(params object[] args) { LogEvent("FakeIAP", args); }
	public static void LogUsePremiumForFuel(params object[] args) { LogEvent("UsePremiumForFuel", args); }
	public static void LogStartRecipe(params object[] args) { LogEvent("StartRecipe", args); }
	public static void LogDailyMissionForPremium(params object[] args) { LogEvent("DailyMissionForPremium", args); }
	public static void LogCollectRecipe(params object[] args) { LogEvent("CollectRecipe", args); }
	public static void LogBattleResult(params object[] args) { LogEvent("BattleResult", args); }
	public static void LogCollectProduction(params object[] args) { LogEvent("CollectProduction", args); }
	public static void LogCollectMission(params object[] args) { LogEvent("CollectMission", args); }
	public static void LogCollectTreasure(params object[] args) { LogEvent("CollectTreasure", args); }
	public static void LogExchangeDriver(params object[] args) { LogEvent("ExchangeDriver", args); }
	public static void LogEquipItem(params object[] args) { LogEvent("EquipItem", args); }
	public static void LogActivateVehicle(params object[] args) { LogEvent("ActivateVehicle", args); }
	public static void LogBailBattle(params object[] args) { LogEvent("BailBattle", args); }

	private static void LogEvent(string name, params object[] args)
	{
		Debug.Log("Analytics: " + name + (args.Length > 0 ? " " + string.Join(", ", args) : string.Empty));
	}
}
