/*
 * Persists the convoy's drivers, current node, fuel and next fuel-drop timestamp, and offers
 * lookups over the driver list. Each lookup scans the list in order and returns the first match,
 * or null or -1 when nothing matches. The static Inst reaches the copy held in StateManager's
 * state data.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class StateConvoy
{
	// vars
	private string m_currentNode;
	private List<StateDriver> m_drivers = new List<StateDriver>();
	private int m_fuel;
	private int m_nextFuelDropAtTS;

	// properties
	public List<StateDriver> Drivers	{ get { return m_drivers; } }
	public string CurrentNode			{ get { return m_currentNode; } set { m_currentNode = value; } }
	public int Fuel						{ get { return m_fuel; } set { m_fuel = value; } }
	public int NextFuelDropAtTS			{ get { return m_nextFuelDropAtTS; } }
	public static StateConvoy Inst		{ get { return StateManager.Instance.StateData.Convoy; } }

	// methods
	public StateDriver FindDriver( string driverID )
	{
		foreach( StateDriver driver in m_drivers )
		{
			if ( driver.DriverID == driverID )
			{
				return driver;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Returns -1 when no driver has this ID, so callers must check before indexing.
	/// </summary>
	public int FindDriverIndex( string driverID )
	{
		for ( int i = 0; i < m_drivers.Count; i++ )
		{
			StateDriver driver = m_drivers[ i ];
			if ( driver.DriverID == driverID )
			{
				return i;
			}
		}
		
		return -1;
	}
	
	/// <summary>
	/// Counts drivers from the front up to the first one whose DriverID is null or empty. For
	/// example, IDs "a", "", "b" give 1, and a list with no empty ID gives its full Count. It reads
	/// the list through Inst.
	/// </summary>
	public int FindFreeDriverSlot()
	{
		int count = 0;
		foreach( StateDriver driver in Inst.Drivers )
		{
			if ( string.IsNullOrEmpty( driver.DriverID ) )
			{
				break;
			}
			count++;
		}
		
		return count;
	}
	
	public StateDriver GetDriverForVehicleUID( string idvehicle )
	{
		for( int index = 0; index < m_drivers.Count; index++ )
		{
			StateDriver driver = m_drivers[ index ];
			if ( driver.IDVehicle == idvehicle )
			{
				return driver;
			}
		}
		return null;
	}

	/// <summary>
	/// Unlike GetDriverForVehicleUID, it first resolves the vehicle through StateGarage and matches
	/// on that vehicle's ID. An unknown vehicle trips the dev assert and returns null.
	/// </summary>
	public StateDriver GetDriverForVehicleID( string vehicleId )
	{
		StateVehicle vehicle = StateGarage.Inst.FindByID( vehicleId );
		DebugUtils.DevAssert( vehicle != null, "statevehicle is null" );
		if ( vehicle != null )
		{
			for( int index = 0; index < m_drivers.Count; index++ )
			{
				StateDriver driver = m_drivers[ index ];
				if ( driver.IDVehicle == vehicle.ID )
				{
					return driver;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Discards every driver, then adds one new driver for each garage internal vehicle,
	/// initialised with an empty string and that vehicle's ID.
	/// </summary>
	public void HackMakeAllActive()
	{
		m_drivers.Clear();
		for( int index = 0; index < StateGarage.Inst.InternalVehicles.Count; index++ )
		{
			StateDriver driver = new StateDriver();
			driver.Init( string.Empty, StateGarage.Inst.InternalVehicles[index].ID );
			m_drivers.Add( driver );
		}
	}
}
