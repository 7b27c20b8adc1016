/*
 * Shows a single equipment panel for the selected garage vehicle. It keeps the level-one weapons
 * of the vehicle's size and orders them by minimum item level. Only the first weapon in that order
 * gets a pooled UIGarageItemPanel.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIWeaponScrollContent : UIScrollContent
{
	#region MonoBehaviour
	protected override void Awake()
	{
		base.Awake();
	}

	protected override void RebuildPanels ()
	{
		// Find items available to equip
		bool hasSelected = !String.IsNullOrEmpty(UIGarageVehiclePanel.SelectedVehicleID);
		DebugUtils.DevAssert(hasSelected, "no selected vehicle");
		if (hasSelected)
		{
			StateVehicle vehicle = StateGarage.Inst.FindByID(UIGarageVehiclePanel.SelectedVehicleID);
			DebugUtils.DevAssert(vehicle != null, "no state vehicle UIWeaponScrollContent");
			if (vehicle != null)
			{
				ConfigVehicle vc = ConfigData.Inst.GetVehicle(vehicle.VehicleID);
				List<ConfigWeapon> weapons = ConfigData.Inst.Weapons.FindAll((cw) =>
				{
					// Weapons must match the vehicle's size, and the ".1" suffix keeps one entry
					// per weapon.
					return (cw.Size == vc.Size) && (cw.ID.EndsWith(".1"));
				});
				
				weapons.Sort((cwa, cwb) =>
				{
					ConfigItem itema = ConfigData.Inst.GetItem(cwa.ID);
					ConfigItem itemb = ConfigData.Inst.GetItem(cwb.ID);
					if (itema.MinimumLevel < itemb.MinimumLevel)
					{
						return -1;
					}
					else if(itema.MinimumLevel == itemb.MinimumLevel)
					{
						return 0;
					}
					else
					{
						return 1;
					}
				});
				
				// Only the weapon with the lowest minimum level is shown; with no matching weapon,
				// no panel is created.
				if (weapons.Count > 0)
				{
					ConfigWeapon w = weapons[0];
					string baseID = ConfigItem.ParseBaseID(w.ID);
					if (!String.IsNullOrEmpty(baseID))
					{
						GameObject obj = Acquire();
						if (obj != null)
						{
							UIGarageItemPanel panel = obj.GetComponent<UIGarageItemPanel>();
							DebugUtils.DevAssert(panel != null, "no UIGarageItemPanel");
							if (panel != null)
							{
								panel.Init(InstallationType.weapon, baseID);
							}
						}
					}
				}
			}
		}
	}
	#endregion
}
