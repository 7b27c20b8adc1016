using UnityEngine;
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

// a rival's driver with the vehicle he drives
[Serializable]
public class StatePOIDriver
{
	private string m_driverId;
	private StateVehicle m_poiVehicle;

	public string DriverID			{ get { return m_driverId; } }
	public StateVehicle POIVehicle	{ get { return m_poiVehicle; } }
}

[Serializable]
public class StatePOIConvoy
{
	private List<StatePOIDriver> m_drivers = new List<StatePOIDriver>();

	public List<StatePOIDriver> Drivers { get { return m_drivers; } }
}

// a point of interest on a map node: a production, a treasure or an enemy (a battle)
[Serializable]
public class StatePOI
{
	// variables
	private string m_uid;
	private string m_nodeId;
	private POIType m_poiType;
	private string m_name;
	private int m_level;
	private string m_battleId;
	private BattleType m_battleType;
	private string m_combatMapId;
	private string m_lootBoxId;
	private string m_enemyGroups;
	private int m_fame;
	private int m_xp;
	private int m_coins;
	private string m_aiLevel;
	private bool m_isRevenge;
	private string m_bailCost;		// "itemId=amount,..."
	private string m_loseCost;
	private StatePOIConvoy m_convoy;	// a rival's convoy, else none
	private string m_productionId;
	private int m_amount;
	private int m_amountAtTS;

	// properties
	public string UID				{ get { return m_uid; } }
	public string NodeID			{ get { return m_nodeId; } }
	public POIType POIType			{ get { return m_poiType; } }
	public string Name				{ get { return m_name; } }
	public int Level				{ get { return m_level; } set { m_level = value; } }
	public string BattleID			{ get { return m_battleId; } }
	public BattleType BattleType	{ get { return m_battleType; } }
	public string CombatMapID		{ get { return m_combatMapId; } }
	public string LootBoxId			{ get { return m_lootBoxId; } }
	public string EnemyGroups		{ get { return m_enemyGroups; } }
	public int Fame					{ get { return m_fame; } }
	public int XP					{ get { return m_xp; } }
	public int Coins				{ get { return m_coins; } }
	public string AILevel			{ get { return m_aiLevel; } }
	public bool IsRevenge			{ get { return m_isRevenge; } }
	public bool IsEnemy				{ get { return !string.IsNullOrEmpty(m_battleId); } }
	public StatePOIConvoy Convoy	{ get { return m_convoy; } }
	public string ProductionID		{ get { return m_productionId; } }
	public int Amount				{ get { return m_amount; } set { m_amount = value; } }
	public int AmountAtTS			{ get { return m_amountAtTS; } set { m_amountAtTS = value; } }

	// methods
	public List<ConfigEnemy> GetEnemies()
	{
		List<ConfigEnemy> enemies = new List<ConfigEnemy>();
		JSONArray groups = string.IsNullOrEmpty(m_enemyGroups) ? null : JSONArray.Parse(m_enemyGroups.Replace("\\\"", "\""));
		if (groups != null)
		{
			foreach (JSONValue group in groups)
			{
				JSONObject obj = new JSONObject();
				obj.Add("id", m_battleId);
				obj.Add("vehicleConfig", group.ToString());
				ConfigEnemy enemy = new ConfigEnemy();
				enemy.SetupFromJson(obj);
				enemies.Add(enemy);
			}
		}
		return enemies;
	}

	public List<StateItem> GetBailCost()	{ return ParseItems(m_bailCost); }
	public List<StateItem> GetLoseCost()	{ return ParseItems(m_loseCost); }

	static List<StateItem> ParseItems(string items)
	{
		List<StateItem> list = new List<StateItem>();
		foreach (string item in (items ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
		{
			string[] parts = item.Split('=');
			list.Add(new StateItem(parts[0].Trim(), int.Parse(parts[1])));
		}
		return list;
	}

	// produced so far, up to the capacity
	public int GetTrueAmount()
	{
		ConfigProduction production = ConfigData.Inst.GetProduction(m_productionId, m_level, true);
		int produced = (StateManager.Instance.GetServerTS() - m_amountAtTS) / Mathf.Max(1, production.ProductionTime) * production.ProducedAmount;
		return Mathf.Min(production.MaxCapacity, m_amount + Mathf.Max(0, produced));
	}

	// -1 when full
	public int GetSecondsToNextProduction()
	{
		ConfigProduction production = ConfigData.Inst.GetProduction(m_productionId, m_level, true);
		if (GetTrueAmount() >= production.MaxCapacity)
		{
			return -1;
		}
		int time = Mathf.Max(1, production.ProductionTime);
		return time - Mathf.Max(0, StateManager.Instance.GetServerTS() - m_amountAtTS) % time;
	}

	public int GetRequiredPremiumForCollect()
	{
		return StateData.SecondsToPremium(GetSecondsToNextProduction());
	}
}

[Serializable]
public class StatePointsOfInterest
{
	private List<StatePOI> m_pois = new List<StatePOI>();

	public static StatePointsOfInterest Inst { get { return StateManager.Instance.StateData.PointsOfInterest; } }

	public StatePOI FindByUID(string uid)
	{
		return m_pois.Find(p => p.UID == uid);
	}

	public StatePOI FindByNode(string nodeId)
	{
		return m_pois.Find(p => p.NodeID == nodeId);
	}

	public StatePOI FindFirstEnemy(string nodeId)
	{
		return m_pois.Find(p => p.NodeID == nodeId && p.IsEnemy);
	}
}
