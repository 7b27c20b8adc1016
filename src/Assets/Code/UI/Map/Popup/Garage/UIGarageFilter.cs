/*
 * Keeps the garage's selected filter in static state shared by all code that reads it, and maps a
 * filter to the vehicle class with the same enum name.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// UI garage filter.
/// </summary>
public class UIGarageFilter : MonoBehaviour
{
    public static readonly string[] GarageFilterIDs =
    {
        "tr.ui.garage_popup_active_units",
        "tr.ui.garage_popup_hq_units",
        "tr.ui.garage_popup_bunker_units"
    };

    public static GarageFilter m_currentFilter = GarageFilter.Active;
    public static GarageFilter CurrentFilter { get { return m_currentFilter; } }
    public static VehicleClass CurrentClass { get { return GarageFilterToVehicleClass(m_currentFilter); } }

    public static VehicleClass GarageFilterToVehicleClass(GarageFilter gf)
    {
        // Matching is by member name, so a filter named Active yields None unless VehicleClass
        // also defines Active.
        if (Enum.IsDefined(typeof(VehicleClass), gf.ToString()) == false)
        {
            return VehicleClass.None;
        }
        return (VehicleClass) Utilities.EnumParse<VehicleClass>(gf.ToString());
    }

    public static void SetCurrent(GarageFilter gf)
    {
        m_currentFilter = gf;
    }
}
