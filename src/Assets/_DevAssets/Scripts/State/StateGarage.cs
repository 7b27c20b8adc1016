/*
 * Holds the player's or enemy's vehicle list for a battle, plus a runtime pool of friendly
 * vehicles and a cache of AI commands per group. The lookup helpers search the same m_vehicles
 * list that the setup methods rebuild. The setup methods pick their source from the server mode or
 * from input: convoy drivers, a JSON array, or config test rows. Each of them clears the list
 * first, fills it, and then sorts it. StateVehicleID wraps a single string ID behind a read-only
 * property.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

[Serializable]
public class StateGarage
{
	/// <summary>
	/// Starts at -1 and is only read through Capacity; no method in this class assigns it.
	/// </summary>
	int m_capacity = -1;
	List<StateVehicle> m_vehicles = new List<StateVehicle>();


    #region Runtime Data - not to be stored
    /// <summary>
    /// The NonSerialized attribute covers only this field, not the dictionary below it.
    /// </summary>
    [NonSerialized]
    private List<StateVehicle> m_friendlyVehicles = new List<StateVehicle>(); // use simple vehicle ID and keep friendies alive in the storage, serve as vehicle pool
    /// <summary>
    /// Only InitCombatTestSetup fills this and clears it. Keys are the group and group index joined
    /// by a dot, and each value collects the AICommands text of every matching row.
    /// </summary>
    private Dictionary<string, List<string>> m_aiGroupCommands = new Dictionary<string, List<string>>();    // cache group id  -> commands


    public int Capacity
    {
        get { return m_capacity; }
    }

    public List<StateVehicle> InternalVehicles
    {
        get { return m_vehicles; }
    }

    public List<StateVehicle> FriendlyVehicles
    {
        get { return m_friendlyVehicles; }
    }

    public Dictionary<string, List<string>> AIGroupCommands
    {
        get { return m_aiGroupCommands; }
    }
    #endregion

	/// <summary>
	/// FindAll returns a new list on each call, so adding to or removing from the result leaves the
	/// garage unchanged.
	/// </summary>
	public List<StateVehicle> GetActiveVehicles()
	{
        List<StateVehicle> activeVehicles = new List<StateVehicle>();
        activeVehicles = m_vehicles.FindAll(sv => sv.IsActive());		
		return activeVehicles;
	}

	public void AddVehicle( StateVehicle vehicle )
	{
	    m_vehicles.Add( vehicle );
	}
    
    public void AddFriendlyVehicle(StateVehicle vehicle)
    {
        m_friendlyVehicles.Add(vehicle);
    }

    /// <summary>
    /// Resolves through StateManager on every access, so it reflects whatever garage the current
    /// state data holds.
    /// </summary>
    public static StateGarage Inst
    {
        get { return StateManager.Instance.StateData.Garage; }
    }

    /// <summary>
    /// Returns 0 when nothing matches. A non-HQ bunker set up by InitDriverVehicleSetup counts as
    /// 3.
    /// </summary>
    public int GetAmount( string vehicleID )
	{
		int amount = 0;
		foreach( StateVehicle v in m_vehicles )
		{
			if( v.VehicleID == vehicleID )
			{
				amount ++;	
			}
		}
		return amount;
	}

    // finds first vehicle with given uniqueID
    public StateVehicle FindByUID(string idVehicle)
    {
        // Returns null when no vehicle has this ID.
        return m_vehicles.Find(sv => sv.ID == idVehicle);
    }

    // finds first vehicle with given ID
    public StateVehicle FindByID(string vehicleID)
	{
        StateVehicle foundVeh = null;
        // The whole list is scanned, so the assert fires on a second match. foundVeh ends as the
        // last match, or null if there is none.
        for (int i = 0; i < m_vehicles.Count; ++i)
        {
            if (m_vehicles[i].VehicleID.Equals(vehicleID))
            {
                DebugUtils.Assert(foundVeh == null, "more than one vehicle of same type");

                foundVeh = m_vehicles[i];
            }
        }
        return foundVeh;
    }

    // finds first vehicle with given baseID
    public StateVehicle FindByBaseID(string baseID)
	{
        // Each stored VehicleID is reduced with ConfigItem.ParseBaseID before comparing, so
        // different variants of one base item all match.
        return m_vehicles.Find(sv => ConfigItem.ParseBaseID(sv.VehicleID) == baseID);
    }

    #region Unimportant Vehicle Setup

    public void InitFriendlyVehicleSetup()
    {
        // A full server game takes no action here. Local or SpreadSheet mode builds from the
        // friendly test rows and then marks the convoy active.
        if (GameApplication.Instance.IsFullServerGame)
        {
        }
        else if ((GameApplication.Instance.ServerMode & (ServerMode.Local | ServerMode.SpreadSheet)) != 0)
        {
            InitCombatTestSetup(ConfigManager.Instance.ConfigData.CombatFriendlyTestVehicles,
                GameApplication.Instance.CombatSetupNumber);
			StateConvoy.Inst.HackMakeAllActive();
        }
        else
        {
            DebugUtils.Assert(false, "not like this, strange server mode");
        }
    }
	
	public void InitDriverVehicleSetup( StatePOIConvoy stateConvoy )
	{
        // do this only for real server for now (makes no sense later)
        DebugUtils.Assert(GameApplication.Instance.IsFullServerGame, "wrong server mode");

        // Cleared first so that calling this again rebuilds the list instead of adding to it.
        m_vehicles.Clear();
	
		foreach ( StatePOIDriver sd in stateConvoy.Drivers )
		{
			if ( sd.POIVehicle == null ) continue;
            
            int count = 1;
		    ConfigVehicle v = ConfigData.Inst.GetVehicle(sd.POIVehicle.VehicleID);
			// A non-HQ bunker is added three times with the same ID, VehicleID and slots. Every
			// other vehicle is added once.
			if( v.UnitType  == UnitType.Bunker && v.Class != VehicleClass.Hq )
			{
				count = 3;
			}
			for (int i = 0; i < count; i++)
			{
				StateVehicle sv = new StateVehicle();
				sv.CreateVehicle(sd.POIVehicle.ID, sd.POIVehicle.VehicleID, sd.POIVehicle.AllSlots);
				AddVehicle(sv);
			}
		}
        
        // Sorting uses StateVehicle's own comparison.
        m_vehicles.Sort();
	}

    public void InitEnemyVehicleSetup()
    {
        if ((GameApplication.Instance.ServerMode & (ServerMode.Local | ServerMode.SpreadSheet)) != 0)
        {
            InitCombatTestSetup(ConfigManager.Instance.ConfigData.CombatEnemyTestVehicles,
                GameApplication.Instance.CombatSetupNumber);

            // parse magic names and output a/ frinedly indices, b/ setup ai groups and it's indices
            CAIGrouper.GroupVehicles(m_vehicles);
        }
        else
        {
            DebugUtils.Assert(false, "not like this, strange server mode");
        }
    }
    
    // enemies of a battle: [{VehicleID, WeaponID, AbilityID, Group, GroupIdx}]
    public void InitEnemyFromJson(string json, bool groupVehicles)
    {
        m_vehicles.Clear();
        // Each element must be an object with the listed keys. GroupIdx is read as a number and
        // cast, so 2.7 becomes 2.
        foreach (JSONValue enemy in JSONArray.Parse(json))
        {
            StateVehicle sv = new StateVehicle();
            sv.InitVehicle(enemy.Obj.GetString("VehicleID"), enemy.Obj.GetString("WeaponID"), enemy.Obj.GetString("AbilityID"));
            sv.AIGroup = enemy.Obj.GetString("Group");
            sv.AIGroupIdx = (int)enemy.Obj.GetNumber("GroupIdx");
            AddVehicle(sv);
        }
        if (groupVehicles)
        {
            CAIGrouper.GroupVehicles(m_vehicles);
        }
        m_vehicles.Sort();
    }

    private void InitCombatTestSetup(List<ConfigCombatTestSetup> vehicles, int setup)
    {
        m_vehicles.Clear();
        AIGroupCommands.Clear();

        StateVehicle sv;
        ConfigWeapon cw;
        ConfigAbility ca;

        foreach (ConfigCombatTestSetup cvs in vehicles)
        {
            // Only rows whose Setup equals the requested setup number are turned into vehicles.
            if (cvs.Setup == setup)
            {
                cw = ConfigManager.Instance.ConfigData.GetWeapon(cvs.WeaponID);
                sv = new StateVehicle();

                sv.CreateEmptyVehicle(cvs.VehicleID);
                // Relies on the empty vehicle having slot 0 for the weapon and slot 1 for the
                // ability.
                sv.AllSlots[0].Weapon.Add(cw.ID);

                if (cvs.AbilityID != null && !cvs.AbilityID.Equals(string.Empty))  // there is no ability
                {
                    ca = ConfigData.Inst.GetAbility(cvs.AbilityID);
                    sv.AllSlots[1].Ability.Add(ca.ID);
                }

                // friendly setup
                if (cvs.Group != null && cvs.Group.Length > 0 && Char.IsDigit(cvs.Group[0]))
                {
                    int friendlyIdx;
                    if(Int32.TryParse(cvs.Group, out friendlyIdx))
                        sv.FriendlyIdx = friendlyIdx;
                    else sv.FriendlyIdx = -1;
                }
                // enemy setup
                else 
                {
                    sv.AIGroup = cvs.Group;         // group range included in the name === B.c1.1 ~ B.c1.2  (for container with 2 childs)
                    sv.AIGroupIdx = cvs.GroupIdx;
                }

                AddVehicle(sv);

                // init AI commands for each group
                if (cvs.AICommands != string.Empty)
                {
                    List<string> aiGroupCommands;
                    // Group "B" with GroupIdx 2 gives key "B.2". Rows that share a key add their
                    // commands to the same list.
                    string aiGroupID = cvs.Group + "." + cvs.GroupIdx.ToString();

                    if (!AIGroupCommands.TryGetValue(aiGroupID, out aiGroupCommands))
                    {
                        aiGroupCommands = new List<string>();
                        AIGroupCommands[aiGroupID] = aiGroupCommands;
                    }

                    aiGroupCommands.Add(cvs.AICommands);
                }
            }
        }

        // Sorted only after all matching rows are added.
        m_vehicles.Sort();
    }
    #endregion
}







[Serializable]
public class StateVehicleID
{
    private string m_id;

    public string ID
    {
        get { return m_id; }
    }
}
