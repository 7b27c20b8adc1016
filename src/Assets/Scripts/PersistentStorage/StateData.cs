using UnityEngine;
using System;
using System.Collections.Generic;

// the player's state as the server sends it (json keys are the field names without m_)
[Serializable]
public class StateData
{
	// variables
	private string m_name = string.Empty;
	private int m_level;
	private int m_xp;
	private int m_fame;
	private string m_tutorialState = string.Empty;	// completed tutorials|active tutorials
	private List<string> m_collectedAchievements = new List<string>();
	private int m_serverTS;
	private int m_nextDailyTradeAtTS;
	private int m_nextDailyFightAtTS;
	private int m_nextAdAvailableAtTS;
	private StateWallet m_wallet = new StateWallet();
	private StateConvoy m_convoy = new StateConvoy();
	private StateGarage m_garage = new StateGarage();
	private StateInventory m_inventory = new StateInventory();
	private StateCrafting m_crafting = new StateCrafting();
	private List<StateMission> m_missions = new List<StateMission>();
	private StatePointsOfInterest m_pointsOfInterest = new StatePointsOfInterest();
	private StateNodesV2 m_nodesV2 = new StateNodesV2();

	// properties
	public static StateData Inst						{ get { return StateManager.Instance.StateData; } }
	public string Name									{ get { return m_name; } }
	public int Level									{ get { return m_level; } }
	public int XP										{ get { return m_xp; } set { m_xp = value; } }
	public int Fame										{ get { return m_fame; } }
	public string TutorialState							{ get { return m_tutorialState; } }
	public string CompletedTutorials					{ get { return TutorialPart(0); } set { m_tutorialState = value + "|" + ActiveTutorials; } }
	public string ActiveTutorials						{ get { return TutorialPart(1); } set { m_tutorialState = CompletedTutorials + "|" + value; } }
	public List<string> CollectedAchievements			{ get { return m_collectedAchievements; } }
	public int ServerTS									{ get { return m_serverTS; } }
	public StateWallet Wallet							{ get { return m_wallet; } }
	public StateConvoy Convoy							{ get { return m_convoy; } }
	public StateGarage Garage							{ get { return m_garage; } }
	public StateInventory Inventory						{ get { return m_inventory; } }
	public StateCrafting Crafting						{ get { return m_crafting; } }
	public List<StateMission> Missions					{ get { return m_missions; } }
	public StatePointsOfInterest PointsOfInterest		{ get { return m_pointsOfInterest; } }
	public StateNodesV2 NodesV2							{ get { return m_nodesV2; } }

	// methods
	string TutorialPart(int index)
	{
		string[] parts = m_tutorialState.Split('|');
		return index < parts.Length ? parts[index] : string.Empty;
	}

	public int SecondsToNextDailyTrade()	{ return Mathf.Max(0, m_nextDailyTradeAtTS - StateManager.Instance.GetServerTS()); }
	public int SecondsToNextDailyFight()	{ return Mathf.Max(0, m_nextDailyFightAtTS - StateManager.Instance.GetServerTS()); }
	public int SecondsToNextAdAvailable()	{ return Mathf.Max(0, m_nextAdAvailableAtTS - StateManager.Instance.GetServerTS()); }

	// premium to skip the given time: the cost of the first time step that covers it
	public static int SecondsToPremium(float seconds)
	{
		List<ConfigTimeCost> costs = ConfigData.Inst.TimeCosts;
		if (seconds <= 0 || costs.Count == 0)
		{
			return 0;
		}
		foreach (ConfigTimeCost cost in costs)
		{
			if (cost.Time >= seconds)
			{
				return cost.Cost;
			}
		}
		ConfigTimeCost last = costs[costs.Count - 1];
		return Mathf.CeilToInt(last.Cost * (float)seconds / last.Time);
	}

	// as the server does: a new vehicle also joins the garage
	public void AddItem(string itemId, int amount)
	{
		m_inventory.AddItemInternal(itemId, amount);
		if (ConfigData.Inst.IsAVehicle(itemId) && m_garage.FindByID(itemId) == null)
		{
			ConfigVehicle configVehicle = ConfigData.Inst.GetVehicle(itemId);
			StateVehicle vehicle = new StateVehicle();
			vehicle.InitVehicle(itemId, configVehicle.DefaultWeapon, null);
			vehicle.Health = vehicle.MaxHealth = (int)configVehicle.Health;
			m_garage.AddVehicle(vehicle);
		}
	}

	public void RemoveItem(string itemId, int amount)
	{
		m_inventory.RemoveItemInternal(itemId, amount);
	}

	public void RemoveCompletedMission(string uid)
	{
		m_missions.RemoveAll(m => m.UID == uid && m.IsCompleted);
	}

	// completes the current task of each mission waiting for this client side task
	public void TryCompleteClientTask(string taskId)
	{
		foreach (StateMission mission in m_missions)
		{
			ConfigTask task = mission.CurrentConfigTask();
			if (task != null && task.ID == taskId)
			{
				int taskIndex = mission.CurrentTask;
				if (GameCompleteMissionTaskCommand.DoIt(mission.UID))
				{
					StateManager.Instance.Memento.TaskCompletedForMission = mission.UID;
					StateManager.Instance.Memento.TaskCompletedIndex = taskIndex;
				}
			}
		}
	}

	// the mission whose current task is won by this battle
	public bool WasTaskCompleted(string battleId, out string missionUid, out int taskIndex)
	{
		foreach (StateMission mission in m_missions)
		{
			ConfigTask task = mission.CurrentConfigTask();
			if (task != null && !string.IsNullOrEmpty(battleId) && task.BattleReq == battleId)
			{
				missionUid = mission.UID;
				taskIndex = mission.CurrentTask;
				return true;
			}
		}
		missionUid = null;
		taskIndex = -1;
		return false;
	}
}
