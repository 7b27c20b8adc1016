/*
 * Puts a driver into a convoy driver slot. DoIt queues the command, writes the driver ID into that
 * slot locally and tries the tutorial client tasks keyed by slot and by driver. OnRequest sends
 * the driver ID and slot number, and OnResponse refreshes the inventory UI.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class GameExchangeDriverCommand : GameCommand
{
	private int		m_slot;
	private string	m_driverID;

	private GameExchangeDriverCommand(int slot, string driverID)
	{
		m_slot = slot;
		m_driverID = driverID;
	}

	static public bool DoIt(int slot, string driverID)
	{
		GameExchangeDriverCommand cmd = new GameExchangeDriverCommand(slot, driverID);

		if (!Verify(slot, driverID)) { return false; }

		if (!GameCommandQueue.Instance.Enqueue(cmd)) { return false; }

		StateConvoy.Inst.Drivers[slot].DriverID = driverID;
		
		// these tutorial tasks are driver specific.  Need to complete them with all the possible driver nodes
		StateData.Inst.TryCompleteClientTask( "tr_exchange_driver." + slot );
		// Both keys are tried, so a task named after either the slot or the driver completes.
		StateData.Inst.TryCompleteClientTask( "tr_exchange_driver." + driverID );
		AnalyticsHub.LogExchangeDriver( driverID );

		return true;
	}

	override public bool OnRequest(int seqId)
	{
		m_seq = seqId;
		m_cmdString = "\"cmd\": \"exchangeDriver\"" +
			",\"driverId\": \"" + m_driverID + "\"" +
			",\"slot\": " + m_slot.ToString();

		return true;
	}

	override public bool OnResponse(JSONObject jobj)
	{
        UIMapEvents.NotifyUpdateInventory();

		return true;
	}

	public static bool Verify(int slot, string driverID)
	{
		return true;
	}
}
