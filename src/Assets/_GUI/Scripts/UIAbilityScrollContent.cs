/*
 * Fills the scroll list with at most one ability panel, for the vehicle selected in the garage. It
 * takes the abilities matching the vehicle's size whose IDs end in ".1". These are sorted by their
 * item config's minimum level, and the first one's base ID initialises a UIGarageItemPanel. When
 * no vehicle is selected or it is not found, no panel is added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UIScrollContent subclass with elements specific to abilities. 
/// </summary>
public class UIAbilityScrollContent : UIScrollContent
{
    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Rebuild the panels.
    /// </summary>
    protected override void RebuildPanels()
    {
        bool valid = !String.IsNullOrEmpty(UIGarageVehiclePanel.SelectedVehicleID);
        DebugUtils.DevAssert(valid, "no selected vehicle");
        if (!valid)
        {
            return;
        }
        
        StateVehicle sv = StateGarage.Inst.FindByID(UIGarageVehiclePanel.SelectedVehicleID);
        DebugUtils.DevAssert(sv != null, "no state vehicle UIWeaponScrollContent");
        if (sv != null)
        {
            ConfigVehicle cv = ConfigData.Inst.GetVehicle(sv.VehicleID);
            List<ConfigAbility> atcalist = ConfigData.Inst.Abilities.FindAll(ca => (ca.Size == cv.Size && ca.ID.EndsWith(".1")));
            // Sorts by MinimumLevel ascending. For example, levels 5 and 3 put the level 3 ability
            // first. List.Sort is unstable, so abilities with equal levels have no fixed order.
            atcalist.Sort((caa, cab) =>
            {
                ConfigItem a = ConfigData.Inst.GetItem(caa.ID);
                ConfigItem b = ConfigData.Inst.GetItem(cab.ID);
                if (a.MinimumLevel < b.MinimumLevel)
                {
                    return -1;
                }
                if (a.MinimumLevel == b.MinimumLevel)
                {
                    return 0;
                }
                return 1;
            });
            if(atcalist.Count > 0)
            {
                ConfigAbility wca = atcalist[0];
                string baseid = ConfigItem.ParseBaseID(wca.ID);
                GameObject go = Acquire();
            // Acquire may return null; in that case, or with an empty base ID, no panel is
            // initialised.
            if (go != null && !String.IsNullOrEmpty(baseid))
            {
                DebugUtils.Assert(go.GetComponent<UIGarageItemPanel>() != null, "no UIGarageItemPanel");
                go.GetComponent<UIGarageItemPanel>().Init(InstallationType.ability, baseid);
            }
            }
        }
    }
}
