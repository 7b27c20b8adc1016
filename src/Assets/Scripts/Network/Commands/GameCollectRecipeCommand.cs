/*
 * Collects a finished crafting recipe. DoIt only checks the premium cap and queues the command.
 * All local prediction runs in OnRequest, when the queue sends the command, because the request
 * needs the recipe's current UID from crafting state. The command requires state, so the queue
 * sends it alone in its batch and refuses other commands until it has been taken from the queue.
 * OnRequest then deducts premium, grants outputs through AddItems, removes the recipe and queues
 * commands that swap a crafted weapon or ability onto the matching vehicle.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Boomlagoon.JSON;

public class GameCollectRecipeCommand : GameCommand
{
	string	m_recipeId;
	int m_maxPremium;

	private GameCollectRecipeCommand(string recipeID, int maxPremium)
	{
		DebugUtils.Assert(recipeID != null, "recipeID");
		m_recipeId = recipeID;
		m_maxPremium = maxPremium;
	}

	public override bool RequiresState { get { return true; } }

	static public bool DoIt(string recipeID, int maxPremium)
	{
		GameCollectRecipeCommand cmd = new GameCollectRecipeCommand( recipeID, maxPremium);

		if (!cmd.Verify()) { return false; }

		if (!GameCommandQueue.Instance.Enqueue( cmd)) { return false; }

		return true;
	}

	override public bool OnRequest(int seqId)
	{
		// Update adds the command to the in-flight list before calling OnRequest, so this
		// assertion holds when no earlier command is still waiting for its reply.
		DebugUtils.Assert( GameCommandQueue.Instance.CommandInFlight() == this, "GameCollectRecipeCommand not correct command in flight");

		// we need to get the current recipe and consume it immediately.

		StateRecipe stateRecipe = StateCrafting.Inst.FindRecipe( m_recipeId);
		
		DebugUtils.DevAssert( stateRecipe != null, "stateRecipe is null");
		if (stateRecipe == null) { return false; }

		// The recipe needs a server UID. An empty UID, or one that starts with
		// GameStartRecipeCommand.HackPrefix, stops the request with false.
		bool isRecipeUIDValid = !string.IsNullOrEmpty( stateRecipe.UID) && 
			!stateRecipe.UID.StartsWith( GameStartRecipeCommand.HackPrefix);

		DebugUtils.DevAssert( isRecipeUIDValid, "recipe fail");
		if (!isRecipeUIDValid) { return false; }

		string uid = stateRecipe.UID;

		m_seq = seqId;
		m_cmdString = "\"cmd\": \"collectRecipe\"" +
			",\"recipeUid\": \"" + uid + "\"" +
			",\"maxPremium\": " + m_maxPremium;

		// apply that predited command locally first

		// from convoy crafting
		StateWallet.Inst.Premium = StateWallet.Inst.Premium - m_maxPremium;

		ConfigRecipe configRecipe = ConfigData.Inst.GetRecipe( m_recipeId);
		AddItems( configRecipe);

		StateCrafting.Inst.Recipes.Remove( stateRecipe);

		StateData.Inst.TryCompleteClientTask( "tk_collect_recipe." + m_recipeId );

		AnalyticsHub.LogCollectRecipe( m_recipeId, m_maxPremium);
		
        UIMapEvents.NotifyUpdateInventory();


		// These DoIt calls can enqueue because this command has already left the queued list, so
		// the swap goes into a later batch behind it. The target is the garage vehicle whose
		// config size matches the ability, and it changes only when its equipped ability has a
		// different base ID.
		ConfigRecipeItem abilityOutput = configRecipe.GetAbilityOutput();
		if( abilityOutput != null )
		{
			ConfigAbility configAbility = ConfigData.Inst.GetAbility( abilityOutput.m_resourceID );
			ConfigVehicle vehicleConfig = ConfigData.Inst.Vehicles.Find( cv => cv.Size == configAbility.Size);
			StateVehicle vehicle = StateGarage.Inst.FindByBaseID( ConfigItem.ParseBaseID( vehicleConfig.ID));

			if( vehicle != null && ConfigItem.ParseBaseID( vehicle.GetEquipedAbility()) != ConfigItem.ParseBaseID( configAbility.ID) )
			{
				GameUnequipItemCommand.DoIt( vehicle.GetEquipedAbility(), vehicle.VehicleID, InstallationType.ability );
				GameEquipItemCommand.DoIt( configAbility.ID, vehicle.VehicleID, InstallationType.ability );
			}
		}
		// The same swap runs for a crafted weapon, matched to a vehicle by the weapon's size.
		ConfigRecipeItem weaponOutput = configRecipe.GetWeaponOutput();
		if( weaponOutput != null )
		{
			ConfigWeapon configWeapon = ConfigData.Inst.GetWeapon( weaponOutput.m_resourceID );
			ConfigVehicle vehicleConfig = ConfigData.Inst.Vehicles.Find( cv => cv.Size == configWeapon.Size);
			StateVehicle vehicle = StateGarage.Inst.FindByBaseID( ConfigItem.ParseBaseID( vehicleConfig.ID ) );

			if( vehicle != null && ConfigItem.ParseBaseID( vehicle.GetEquipedWeapon()) != ConfigItem.ParseBaseID( configWeapon.ID) )
			{
				GameUnequipItemCommand.DoIt( vehicle.GetEquipedWeapon(), vehicle.VehicleID, InstallationType.weapon );
				GameEquipItemCommand.DoIt( configWeapon.ID, vehicle.VehicleID, InstallationType.weapon );
			}
		}


		return true;
	}

	override public bool OnResponse(JSONObject responseObj)
	{
		if( responseObj.ContainsKey( "recipeId"))
		{
			// The ID is checked only when the server echoes recipeId.
			DebugUtils.Assert( responseObj.GetString( "recipeId") == m_recipeId, "recipeID doesn't match");
		}
		return true;
	}

	private bool Verify()
	{
		// A balance equal to the cap passes.
		if( StateWallet.Inst.Premium < m_maxPremium )
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Grants a recipe's outputs and evens out weapon and ability stacks. A vehicle output is added
	/// first, and the loop then looks that vehicle up in the garage by the same ID to auto-equip
	/// onto it.
	/// </summary>
	private void AddItems( ConfigRecipe configRecipe )
	{
		// add the item to the inventory
		ConfigRecipeItem vehicleOutput = configRecipe.GetVehicleOutput();
		if( vehicleOutput != null )
		{
			StateData.Inst.AddItem( vehicleOutput.m_resourceID, vehicleOutput.m_amount );
		}
		
		foreach( ConfigRecipeItem outputs in configRecipe.GetOutputs())
		{
			string baseID = ConfigItem.ParseBaseID( outputs.m_resourceID);
			// An output with no base ID is skipped completely, so no item is added for it.
			if( string.IsNullOrEmpty( baseID) )
			{
				continue;
			}

			StateData.Inst.AddItem( outputs.m_resourceID, outputs.m_amount );

			// Used is set to the number in use on all vehicles for this base ID. If the item is
			// auto-equipped below, it is forced to 1.
			int numUsedOnAllVehicles = StateInventory.Inst.GetUsedByBase( baseID, true);

			StateInventorySlot inventorySlot = StateInventory.Inst.Find( outputs.m_resourceID);
			DebugUtils.Assert( inventorySlot != null, "can't find slot for" + outputs.m_resourceID );
			inventorySlot.Used = numUsedOnAllVehicles;

			if( vehicleOutput != null)
			{
				StateVehicle vehicle = StateGarage.Inst.FindByID( vehicleOutput.m_resourceID);
				DebugUtils.Assert(vehicle != null, "statevehicle is null");

				string equipedWeapon = vehicle.GetEquipedWeapon();
				if( ConfigData.Inst.IsAWeapon( outputs.m_resourceID ) )
				{
					// if we didnt have anything equipped, or it's teh same base weapon
					if( string.IsNullOrEmpty( equipedWeapon ) ||
						ConfigItem.ParseBaseID( equipedWeapon ) == baseID )
					{
						vehicle.SetEquipedWeapon( outputs.m_resourceID );
						inventorySlot.Used = 1; // force it to 1 for the auto-equip convenience
					}

				}

				string equipedAbility = vehicle.GetEquipedAbility();
				if( ConfigData.Inst.IsAnAbility( outputs.m_resourceID ) )
				{
					// if we didnt have anything equipped, or it's the same base ability
					if( string.IsNullOrEmpty( equipedAbility ) ||
						ConfigItem.ParseBaseID( equipedAbility) == baseID )
					{
						vehicle.SetEquipedAbility( outputs.m_resourceID );
						inventorySlot.Used = 1; // force it to 1 for the auto-equip convenience
					}

				}
			}

			// weapons/abilities, only allow items of the same base weapon to exist
			foreach( StateInventorySlot slot in StateInventory.Inst.Slots )
			{
				// One unit is removed from every other slot with the new output's base ID, so the
				// crafted item replaces older variants; the output's own slot is kept.
				string slotBaseID = ConfigItem.ParseBaseID( slot.ResourceID);
				if( string.IsNullOrEmpty( slotBaseID))
				{
					continue;
				}

				if( baseID == slotBaseID )
				{
					if( slot.ResourceID != outputs.m_resourceID )
					{
						StateData.Inst.RemoveItem( slot.ResourceID, 1 );
					}
				}
			}
		}
	}

}
