/*
 * Activates or deactivates a garage vehicle by queueing a server command once the vehicle is found
 * in the garage. OnRequest builds the body of the activateVehicle or deactivateVehicle command
 * when the queue sends it. The overload that takes a driver also updates the local convoy state at
 * once: it unassigns the vehicle, reassigns it, completes client tasks and logs analytics.
 */
using System;
using Boomlagoon.JSON;
using UnityEngine;

public class GameActivateVehicleCommand : GameCommand
{
	private string m_vehicleId;
	private bool m_activate;
	/// <summary>
	/// -1 means no slot was given.
	/// </summary>
	private int m_driver;
	
	private GameActivateVehicleCommand(string vehicleId, bool activate, int driver)
	{
		m_vehicleId = vehicleId;
		m_activate = activate;
		m_driver = driver;
	}

	/// <summary>
	/// Only verifies and enqueues; local convoy state is left as it is.
	/// </summary>
	public static bool DoIt(string vehicleId, bool activate)
	{
		GameActivateVehicleCommand cmd = new GameActivateVehicleCommand(vehicleId, activate, -1);

		if (!Verify(vehicleId))
		{
			return false;
		}

		if (!GameCommandQueue.Instance.Enqueue(cmd))
		{
			return false;
		}

		return true;
	}

	public static bool DoIt(string vehicleId, bool activate, int driver)
	{
		GameActivateVehicleCommand cmd = new GameActivateVehicleCommand(vehicleId, activate, driver);
		
		if (!Verify(vehicleId))
		{
			return false;
		}
		
		if (!GameCommandQueue.Instance.Enqueue(cmd))
		{
			return false;
		}
		
		// offline support
		bool succeeded = false;

		StateVehicle stateVeh = StateGarage.Inst.FindByID(vehicleId);
		DebugUtils.DevAssert(stateVeh != null, "stateVehicle null");
		
		if (stateVeh != null)
		{
			// Whoever holds the vehicle is unassigned first, so deactivating leaves it with no
			// driver and activating never leaves it on two drivers.
			StateDriver removeDriver = StateConvoy.Inst.GetDriverForVehicleID(vehicleId);
			if (removeDriver != null)
			{
				removeDriver.IDVehicle = String.Empty;
			}

			StateDriver stateDriver = null;

			if (activate)
			{
				// Any value other than -1 is used directly as an index into Drivers; -1 takes the
				// first driver with no vehicle, and if there is none, no tasks are completed.
				if (driver != -1)
				{
					stateDriver = StateConvoy.Inst.Drivers[driver];
					stateDriver.IDVehicle = stateVeh.ID;
				}
				else
				{
					foreach (StateDriver testStateDriver in StateConvoy.Inst.Drivers)
					{
						if (string.IsNullOrEmpty(testStateDriver.IDVehicle))
						{
							stateDriver = testStateDriver;
							stateDriver.IDVehicle = stateVeh.ID;
							break;
						}
					}
				}
			}

			if (stateDriver != null)
			{
				StateData.Inst.TryCompleteClientTask("tr_activate_vehicle." + vehicleId + "." + stateDriver.DriverID);
				StateData.Inst.TryCompleteClientTask("tr_activate_vehicle." + vehicleId);
				StateData.Inst.TryCompleteClientTask("tr_activate_vehicle." + driver);
			}

			string driverID = string.Empty;
			// The analytics driver ID stays empty when no slot was given, even if a free driver
			// was chosen.
			if (driver != -1)
				driverID = StateConvoy.Inst.Drivers[driver].DriverID;

			AnalyticsHub.LogActivateVehicle(driverID, vehicleId);
			succeeded = true;
		}
		
		return succeeded;
	}

	/// <summary>
	/// The vehicle is checked again at send time. For a vehicle with UID "v1" and slot 2, the body
	/// is "cmd": "activateVehicle","vehicleUid": "v1","slotNumber": 2 without enclosing braces.
	/// </summary>
	public override bool OnRequest(int seqId)
	{
		m_seq = seqId;
		
		if (!Verify(m_vehicleId))
		{
			return false;
		}
		
		StateVehicle stateVeh = StateGarage.Inst.FindByID(m_vehicleId);
		if (stateVeh == null) 
		{
			return false;
		}

		if (m_activate)
		{
			if (m_driver != -1)
			{
				m_cmdString = "\"cmd\": \"activateVehicle\"," +
				"\"vehicleUid\": \"" + stateVeh.ID + "\"," +
				"\"slotNumber\": " + m_driver;
			}
			else
			{
				m_cmdString =
				"\"cmd\": \"activateVehicle\"," +
				"\"vehicleUid\": \"" + stateVeh.ID + "\"";
			}
		}
		else
		{	
			m_cmdString = 
			"\"cmd\": \"deactivateVehicle\"," +
				"\"vehicleUid\": \"" + stateVeh.ID + "\"";
		}

		return true;
	}

	public override bool OnResponse(JSONObject jobj)
	{
		return true;
	}

	public static bool Verify(string vehID)
	{
		return StateGarage.Inst.FindByID(vehID) != null;
	}
}
