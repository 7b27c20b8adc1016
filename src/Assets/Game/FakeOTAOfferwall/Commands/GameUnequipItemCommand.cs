/*
 * Removes an item from a vehicle. DoIt checks that the item is the first entry of one of the
 * vehicle's weapon, ability or equipment slots, then queues the request. It then clears the
 * vehicle's equipped weapon or ability and resets the item's used count locally. OnRequest sends
 * the vehicle's ID with slot number 0, and OnResponse only refreshes the inventory UI.
 */
using UnityEngine;

using Boomlagoon.JSON;

public class GameUnequipItemCommand : GameCommand
{
    private string m_itemID;
    private string m_vehicleID;
    private InstallationType m_slotType;

    private GameUnequipItemCommand(string itemID, string vehicleID, InstallationType slotType)
    {
        m_itemID = itemID;
        m_vehicleID = vehicleID;
        m_slotType = slotType;

    }

    public static bool DoIt(string itemID, string vehicleID, InstallationType slotType)
    {
        GameUnequipItemCommand command = new GameUnequipItemCommand(itemID, vehicleID, slotType);

        // Verify is static and checks the arguments rather than the command built above, which is
        // dropped on failure.
        if (!Verify(itemID, vehicleID))
        {
            return false;
        }

        if (!GameCommandQueue.Instance.Enqueue(command))
        {
            return false;
        }

        bool ok = false;

        StateVehicle stateVehicle = StateGarage.Inst.FindByID(vehicleID);
        DebugUtils.DevAssert(stateVehicle != null, "statevehicle is null");
        if (stateVehicle != null)
        {
            // An item that is neither a weapon nor an ability, such as one found only in an
            // equipment slot, passes Verify but reaches the assert below instead of being
            // unequipped.
            if (ConfigData.Inst.IsAWeapon(itemID))
            {
                stateVehicle.SetEquipedWeapon(string.Empty);
            }
            else if (ConfigData.Inst.IsAnAbility(itemID))
            {
                stateVehicle.SetEquipedAbility(string.Empty);
            }
            else
            {
                DebugUtils.Assert(false, "wrong type in GameUnequipItemCommand");
            }

            // The used count is reset to 0 whichever branch ran above.
            StateInventory.Inst.SetUsed(itemID, 0);
            ok = true;
        }

        return ok;
    }

    public override bool OnRequest(int seqId)
    {
        // The vehicle is looked up again when the request is built, so a vehicle gone from the
        // garage since DoIt makes OnRequest return false.
        StateVehicle vehicle = StateGarage.Inst.FindByID(m_vehicleID);
        DebugUtils.DevAssert(vehicle != null, "statevehicle is null");

        if (vehicle == null)
        {
            return false;
        }

        m_seq = seqId;
        m_cmdString = "\"cmd\": \"unequipItem\"" +
            ",\"itemId\": \"" + m_itemID + "\"" +
            ",\"vehicleUid\": \"" + vehicle.ID + "\"" +
            ",\"slotType\": \"" + m_slotType.ToString() + "\"" +
            ",\"slotNumber\": " + 0;

        return true;
    }

    public override bool OnResponse(JSONObject jobj)
    {
        UIMapEvents.NotifyUpdateInventory();
        return true;
    }

    public static bool Verify(string itemID, string vehicleID)
    {
        StateVehicle stateVehicle = StateGarage.Inst.FindByID(vehicleID);
        DebugUtils.DevAssert(stateVehicle != null, "state vehicle is null");
        if (stateVehicle == null)
        {
            return false;
        }

        // Only index 0 of each slot list is compared, so an item at a later position does not
        // count as equipped.
        foreach (StateVehicleSlots cSlot in stateVehicle.AllSlots)
        {
            if (cSlot.Weapon != null && cSlot.Weapon.Count != 0 && cSlot.Weapon[0] == itemID)
            {
                return true;
            }
            if (cSlot.Ability != null && cSlot.Ability.Count != 0 && cSlot.Ability[0] == itemID)
            {
                return true;
            }

            if (cSlot.Equipment != null && cSlot.Equipment.Count != 0 && cSlot.Equipment[0] == itemID)
            {
                return true;
            }
        }

        return false;
    }
}
