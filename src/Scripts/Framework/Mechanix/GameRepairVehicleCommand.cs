using UnityEngine;

/// <summary>
/// Repairs a vehicle to full health: after queueing the request it sets health to MaxHealth, stamps
/// the repair time with the server timestamp and deducts up to maxPremium from the wallet.
/// </summary>
public class GameRepairVehicleCommand : GameCommand
{
	private string m_vehicleUid;
	private int m_amount;
	private int m_maxPremium;

	private GameRepairVehicleCommand(string vehicleUid, int amount, int maxPremium)
	{
		m_vehicleUid = vehicleUid;
		m_amount     = amount;
		m_maxPremium = maxPremium;
	}

	public static bool DoIt(string vehicleUid, int amount, int maxPremium)
	{
		GameRepairVehicleCommand cmd = new GameRepairVehicleCommand(vehicleUid, amount, maxPremium);

		if (!cmd.Verify())
			return false;

		if (!GameCommandQueue.Instance.Enqueue(cmd))
			return false;
		
		// Copied from server.
		bool success = true;
		StateVehicle vehicle = StateGarage.Inst.FindByUID(vehicleUid);           
		
		if (vehicle != null)
		{
			vehicle.Health = vehicle.MaxHealth;
			vehicle.LastRepairAtTS = StateManager.Instance.GetServerTS();

			// Clamped at zero, so premium 5 with maxPremium 8 ends at 0, not -3; the full
			// maxPremium is subtracted whatever amount was requested.
			StateData.Inst.Wallet.Premium = Mathf.Max(0, StateData.Inst.Wallet.Premium - maxPremium);
		}
		else
		{
			success = false;
		}

		// Analytics and the inventory event run even when the vehicle was not found and false is
		// returned.
		AnalyticsHub.LogRepairVehicle(maxPremium);

		UIMapEvents.NotifyUpdateInventory();

		return success;
	}

	public override bool OnRequest(int seqId)
	{
		m_seq = seqId;
		m_cmdString = "\"cmd\": \"repairVehicle\"," + 
                        "\"vehicleUid\": \"" + m_vehicleUid + "\"" +
                        ",\"amount\": " + m_amount + 
                        ",\"maxPremium\": " + m_maxPremium;

		if (!Verify())
			return false;

		return true;
	}

	public override bool OnResponse(Boomlagoon.JSON.JSONObject jsonObj)
	{
		return true;
	}
	
	private bool Verify()
	{
		return true;
	}
}
