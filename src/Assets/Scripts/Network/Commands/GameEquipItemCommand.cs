/*
 * Equips an inventory item onto a vehicle's weapon or ability slot. DoIt checks that the item is
 * in inventory and the vehicle is in the garage, queues the command, then predicts the result by
 * setting the slot and marking the item used. OnRequest looks the vehicle up again and sends its
 * ID, the slot type and slot number 0. OnResponse refreshes the inventory UI.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class GameEquipItemCommand : GameCommand
{
	private string	m_itemID;
	private string	m_vehicleID;
	private InstallationType m_slotType;

	private GameEquipItemCommand(string itemID, string vehicleID, InstallationType slotType)
	{
		m_itemID = itemID;
		m_vehicleID = vehicleID;
		m_slotType = slotType;
	}

	static public bool DoIt(string itemID, string vehicleID, InstallationType slotType)
	{
		GameEquipItemCommand cmd = new GameEquipItemCommand(itemID, vehicleID, slotType);

		if (!Verify(itemID, vehicleID)) { return false; }

		if (!GameCommandQueue.Instance.Enqueue(cmd)) { return false; }

		bool success = false;

		StateVehicle stateVehicle = StateGarage.Inst.FindByID( vehicleID);
		DebugUtils.DevAssert( stateVehicle != null, "statevehicle is null");

		if( stateVehicle != null)
		{
			// The slot comes from the item's config type, not from slotType. An item that is
			// neither a weapon nor an ability only trips a dev assertion; it is still marked used
			// and DoIt returns true.
			if( ConfigData.Inst.IsAWeapon( itemID ) )
			{
				stateVehicle.SetEquipedWeapon( itemID );
			}
			else if( ConfigData.Inst.IsAnAbility( itemID ) )
			{
				stateVehicle.SetEquipedAbility( itemID );
			}
			else
			{
				DebugUtils.DevAssert( false, "wrong type in GameEquipItemCommand");
			}
			StateInventory.Inst.SetUsed( itemID, 1 );
			AnalyticsHub.LogEquipItem( vehicleID, itemID );
			success = true;
		}

		return success;
	}

	override public bool OnRequest(int seqId)
	{
		StateVehicle vehicle = StateGarage.Inst.FindByID( m_vehicleID);
		DebugUtils.DevAssert( vehicle != null, "statevehicle is null");
		if (vehicle == null) { return false; }

		m_seq = seqId;
		m_cmdString = "\"cmd\": \"equipItem\"" +
			",\"itemId\": \"" + m_itemID + "\"" +
			",\"vehicleId\": \"" + vehicle.ID + "\"" +
			",\"slotType\": \"" + m_slotType.ToString() + "\"" +
			",\"slotNumber\": " + 0; 

		return true;
	}
	override public bool OnResponse(JSONObject jobj)
	{
        UIMapEvents.NotifyUpdateInventory();
		return true;
	}

	public static bool Verify(string itemID, string vehicleId)
	{
		return StateInventory.Inst.Slots.Exists( slot => slot.ResourceID == itemID ) &&
			   StateGarage.Inst.FindByID( vehicleId) != null;
	}
}
