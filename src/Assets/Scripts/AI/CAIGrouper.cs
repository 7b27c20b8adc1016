/*
 * Gives a default AI group, with group index 0, to each vehicle that has a config but no AIGroup.
 * Bunkers and camps get their own groups. Units with an artillery or missile weapon come next,
 * then units faster than the hit-and-run threshold, and the rest fall into OTH.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class CAIGrouper : MonoBehaviour
{
	public static void GroupVehicles(List<StateVehicle> vehicles)
	{
		foreach (StateVehicle sv in vehicles)
		{
			if (sv.AIGroup != null && sv.AIGroup != string.Empty)
				continue;

			ConfigVehicle cv = ConfigData.Inst.GetVehicle(sv.VehicleID);
			DebugUtils.DevAssert(cv != null, "configVehicle is null");

			if (cv != null)
			{
				sv.AIGroupIdx = 0;

				if (cv.UnitType == UnitType.Bunker)
				{
					sv.AIGroup = CAIMain.GroupType.BK0.ToString();
					continue;
				}
				if (cv.UnitType == UnitType.Camp)
				{
					sv.AIGroup = CAIMain.GroupType.CA0.ToString();
					continue;
				}

				ConfigWeapon cw = null;
				string cwp = sv.GetEquipedWeapon();
				if (!string.IsNullOrEmpty(cwp))
					cw = ConfigData.Inst.GetWeapon(cwp);

				sv.AIGroup = CAIMain.GroupType.OTH.ToString();
				
				if (cw != null)
				{
					if (cw.Type == WeaponType.Artillery ||cw.Type == WeaponType.Missile)
					{
						sv.AIGroup =  CAIMain.GroupType.ART.ToString();
						continue;
					}
				}

				// This is checked after the weapon, so a fast artillery unit stays ART.
				if (cv.MaxSpeed > ConfigConsts.Inst.AIHitAndRunSpeedThreshold)
				{
					sv.AIGroup = CAIMain.GroupType.HAR.ToString();
				}
			}
		}
	}
}
