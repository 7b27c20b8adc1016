/*
 * Holds one vehicle's read-only configuration: class, size, unit type, combat stats, prefab, mesh
 * and icon names, and a default weapon ID. The methods resolve related entries through the shared
 * ConfigData instance. GetBaseAbility and GetBaseWeapon pick from entries of the vehicle's size
 * whose IDs end in ".1", ordered by the minimum level of the matching item. GetDefaultWeapon looks
 * up the weapon named by m_defaultWeapon. GetVehicleClassIconName builds a UI icon path from the
 * class and unit type.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using System;

[System.Serializable]
public class ConfigVehicle : ConfigIfc
{
    public const int NumAbilities = 2;
    public const int NumWeapons = 2;

    string m_id;
    bool m_hasTurret;
    string m_vehPrefabName;
    string m_meshName;
    string m_iconName;
    string m_defaultWeapon;
    VehicleClass m_class = VehicleClass.Invalid;
    UnitSize m_size = UnitSize.Invalid;
    UnitType m_unitType = global::UnitType.Invalid;
    /// <summary>
    /// Numeric stats default to -1, so an entry that leaves a stat unset reads -1 rather than zero.
    /// </summary>
    float m_attackRangeMultiplier = -1f;
    float m_health = -1f;
    float m_armor = -1f;
    float m_rearArmor = -1f;
    float m_sizeFactor = -1f;
    int m_sortingOrder = -1;
    float m_maxSpeed = -1f;
    /// <summary>
    /// Opt0 and Opt1 default to empty strings rather than null.
    /// </summary>
    string m_opt0 = string.Empty;
    string m_opt1 = string.Empty;

    public ConfigVehicle()
    {
    }

    public string ID
    {
        get { return m_id; }
    }

    public VehicleClass Class
    {
        get { return m_class; }
    }

    public UnitSize Size
    {
        get { return m_size; }
    }

    public UnitType UnitType
    {
        get { return m_unitType; }
    }

    public float AttackRangeMultiplier
    {
        get { return m_attackRangeMultiplier; }
    }

    public float Health
    {
        get { return m_health; }
    }

    public float Armor
    {
        get { return m_armor; }
    }

    public float RearArmor
    {
        get { return m_rearArmor; }
    }

    public float SizeFactor
    {
        get { return m_sizeFactor; }
    }

    public bool HasTurret
    {
        get { return m_hasTurret; }
    }

    public string VehPrefabName
    {
        get { return m_vehPrefabName; }
    }

    public string MeshName
    {
        get { return m_meshName; }
    }

    public string IconName
    {
        get { return m_iconName; }
    }

    public int SortingOrder
    {
        get { return m_sortingOrder; }
    }

    public float MaxSpeed
    {
        get { return m_maxSpeed; }
    }

    public string DefaultWeapon
    {
        get { return m_defaultWeapon; }
    }

    public string Opt0
    {
        get { return m_opt0; }
    }

    public string Opt1
    {
        get { return m_opt1; }
    }

    public bool IsHQ()
    {
        return m_class == VehicleClass.Hq;
    }


    /// <summary>
    /// Appends a lowercase enum name to UIPaths.IconVehicleClassBase. A Base vehicle of unit type
    /// Bunker or Camp gets the Camp suffix, and any other Base vehicle falls through to its own
    /// class name. A Defence vehicle always gets the None suffix.
    /// </summary>
    public string GetVehicleClassIconName()
    {
		if (VehicleClass.Base == m_class)
		{
			if (global::UnitType.Bunker == m_unitType || global::UnitType.Camp == m_unitType)
			{
				return UIPaths.IconVehicleClassBase + global::UnitType.Camp.ToString().ToLower();
			}
		}

        if (VehicleClass.Defence == m_class)
        {
            return UIPaths.IconVehicleClassBase + global::UnitType.None.ToString().ToLower();
        }
		
        return UIPaths.IconVehicleClassBase + m_class.ToString().ToLower();
    }

    public ConfigAbility GetBaseAbility(int index)
    {
        // The candidates are abilities of the same size whose ID ends in ".1".
        // ConfigItem.ParseLevel reads such an ID as level 1 when it has a single dot.
        List<ConfigAbility> abilities = ConfigData.Inst.Abilities.FindAll(ca => ca.Size == m_size && ca.ID.EndsWith(".1"));
        // Sorts ascending by the MinimumLevel of the ConfigItem with the same ID, so index 0 is
        // the entry with the lowest minimum level. GetItem runs on every comparison. List.Sort is
        // not stable, so entries with equal levels have no fixed order between them.
        abilities.Sort(delegate(ConfigAbility a, ConfigAbility b)
        {
            ConfigItem aItem = ConfigData.Inst.GetItem(a.ID);
            ConfigItem bItem = ConfigData.Inst.GetItem(b.ID);

            if (aItem.MinimumLevel < bItem.MinimumLevel)
                return -1;
            if (aItem.MinimumLevel == bItem.MinimumLevel)
                return 0;
            return 1;
        });

        // Returns the entry at position index. A negative or too-large index reaches the assertion
        // below.
        for (int i = 0; i < abilities.Count; i++)
        {
            if (i == index)
                return abilities[i];
        }

        // When no entry matches, a development assertion reports the vehicle ID and the index, and
        // the entry with ID "any" is returned instead.
        DebugUtils.DevAssert(false, "GetBaseAbility no ability " + m_id + " " + index);
        return ConfigData.Inst.GetAbility("any");
    }

    /// <summary>
    /// Uses the same size and ".1" filter, ordering by minimum level and fallback as
    /// GetBaseAbility, applied to the weapons list.
    /// </summary>
    public ConfigWeapon GetBaseWeapon(int index)
    {
        List<ConfigWeapon> weapons = ConfigData.Inst.Weapons.FindAll(ca => ca.Size == m_size && ca.ID.EndsWith(".1"));
        weapons.Sort(delegate(ConfigWeapon a, ConfigWeapon b)
        {
            ConfigItem aItem = ConfigData.Inst.GetItem(a.ID);
            ConfigItem bItem = ConfigData.Inst.GetItem(b.ID);

            if (aItem.MinimumLevel < bItem.MinimumLevel)
                return -1;
            if (aItem.MinimumLevel == bItem.MinimumLevel)
                return 0;
            return 1;
        });

        for (int i = 0; i < weapons.Count; i++)
        {
            if (i == index)
                return weapons[i];
        }

        DebugUtils.DevAssert(false, "GetBaseWeapon no weapon " + m_id + " " + index);
        return ConfigData.Inst.GetWeapon("any");
    }

    /// <summary>
    /// What comes back for an ID that isn't found depends on ConfigData.GetWeapon.
    /// </summary>
    public ConfigWeapon GetDefaultWeapon()
    {
        return ConfigData.Inst.GetWeapon(m_defaultWeapon);
    }
}
