/*
 * Holds one read-only combat test setup entry: the vehicle, weapon and ability IDs, a faction, a
 * setup number, a group name and index, and a string of AI commands.
 */
using UnityEngine;
using LitJson;
using System;

[System.Serializable]
public class ConfigCombatTestSetup
{
	string m_vehicleID;
	string m_weaponID;
	string m_abilityID;
	/// <summary>
	/// Faction starts as Invalid and Setup starts as -1. Group and AICommands start as empty
	/// strings rather than null.
	/// </summary>
	Faction m_faction = Faction.Invalid;
    int m_setup = -1;
    string m_group = string.Empty;
	int m_groupIdx;
	string m_aICommands = string.Empty;

    public ConfigCombatTestSetup()
    {
    }

	public string VehicleID
	{
		get { return m_vehicleID; }
	}
	
	public string WeaponID
	{
		get { return m_weaponID; }
	}

	public string AbilityID
	{
		get { return m_abilityID; }
	}

	public Faction Faction
	{
		get { return m_faction; }		
	}

	public int Setup
	{
		get{ return m_setup;}	
	}

	public string Group
	{
		get{ return m_group;}	
	}

	public int GroupIdx
	{
		get{ return m_groupIdx;}	
	}

	public string AICommands
	{
		get {return m_aICommands;}	
	}
}
