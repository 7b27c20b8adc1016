/*
 * Serializable state of one vehicle: its unique ID, config VehicleID, equipment slots, health and
 * last self-repair timestamp, plus AI group and friendly-order data that are not serialized.
 * Repair progress is not stored; TrueHealth, the repair times and RepairTimeToNext are computed on
 * each read from Health, MaxHealth, the server clock and a per-point time taken from config.
 * CreateEmptyVehicle sets up the fixed layout of slot 0 for the weapon and slot 1 for the ability,
 * which InitVehicle relies on. Driver lookups go through StateConvoy. The notification methods
 * pick the lowest-level matching weapon or ability from config and test its ConfigItem state
 * flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class StateVehicleSlots
{
    /// <summary>
    /// Each list stays null until it is assigned; the weapon and ability lists are created by the
    /// CreateEmpty methods below.
    /// </summary>
    private List<string> m_equipment;
    private List<string> m_ability;
    private List<string> m_weapon;

    public StateVehicleSlots()
    {
    }

    public List<string> Equipment
    {
        get { return m_equipment; }
    }

    public List<string> Ability
    {
        get { return m_ability; }
    }

    public List<string> Weapon
    {
        get { return m_weapon; }
    }
    
    public void CreateEmptyWeapon()
    {
        // Calling this again keeps an existing list and its entries.
        if (m_weapon == null) m_weapon = new List<string>();
    }
    
    public void CreateEmptyAbility()
    {
        if (m_ability == null) m_ability = new List<string>();
    }
}

[Serializable]
public class StateVehicle : IComparable<StateVehicle>
{
    private string               m_id;
    private string               m_vehicleId;
    /// <summary>
    /// Once CreateEmptyVehicle has run, slot 0 carries the weapon list and slot 1 the ability list;
    /// CreateVehicle can replace this list with the caller's own.
    /// </summary>
    private List<StateVehicleSlots> m_slots = new List<StateVehicleSlots>();
    private int                  m_health;
    /// <summary>
    /// Seconds on the server clock, compared with StateManager.GetServerTS in
    /// SecondsSinceLastRepair.
    /// </summary>
    private int                  m_lastRepairAtTS; // server timestamp of last self-repair
    private int                  m_maxHealth;
    
    [NonSerialized]
    private string               m_aiGroup = CAIMain.GroupType.OTH.ToString();
    [NonSerialized]
    private int                  m_aiGroupIdx;
    [NonSerialized]
    private int                  m_friendlyIdx = -1;



    public string ID
    {
        get { return m_id; }
    }

    public string VehicleID
    {
        get { return m_vehicleId; }
        set { m_vehicleId = value; }
    }

    public List<StateVehicleSlots> AllSlots
    {
        get { return m_slots; }
    }

    public int Health
    {
        get { return m_health; }
        set { m_health = value; }
    }

    public int LastRepairAtTS
    {
        get { return m_lastRepairAtTS; }
        set { m_lastRepairAtTS = value; }
    }

    public int MaxHealth
    {
        get { return m_maxHealth; }
        set { m_maxHealth = value; }
    }

    public string AIGroup
    {
        get { return m_aiGroup; }
        set { m_aiGroup = value; }
    }

    public int AIGroupIdx
    {
        get { return m_aiGroupIdx; }
        set { m_aiGroupIdx = value; }
    }

    // for custom ordered friendly vehicles
    public int FriendlyIdx
    {
        get { return m_friendlyIdx; }
        set { m_friendlyIdx = value; }
    }

    // only for UI visualization, currently we don't store progress of repair
    // each time we increase health, we update lastRepairAtTS so the health can't regenerate past that point
    public int TrueHealth            { get
    {
        // Example: MaxHealth 100, Health 90, 10 seconds per point and 35 seconds since the last
        // repair give a TotalRepairTime of 100 and 65 seconds left. The 35 elapsed seconds give
        // floor(3.5) = 3 points, so TrueHealth is 93. With no time left, or a per-point time of 0,
        // it reports MaxHealth.
        float timeLeft = TotalRepairTimeLeft;
        return timeLeft > 0
                    ? Health + Mathf.FloorToInt((TotalRepairTime - TotalRepairTimeLeft) / OnePointRepairTime)
                    : MaxHealth;
    } }

    public int SecondsSinceLastRepair { get { return StateManager.Instance.GetServerTS() - m_lastRepairAtTS; } }
    public int RepairAmount           { get { return MaxHealth - Health; } }
    public int TrueRepairAmount       { get { return MaxHealth - TrueHealth; } }
    public float TotalRepairTime      { get
    {
        // Full repair time for all missing points; 0 when already at MaxHealth.
        return RepairAmount*OnePointRepairTime;
    } }
    
    /// <summary>
    /// Clamped at 0, so a long wait never gives negative time left.
    /// </summary>
    public float TotalRepairTimeLeft  { get { return Mathf.Max(0, TotalRepairTime - SecondsSinceLastRepair); } }
    
    public float OnePointRepairTime
    {
        get
        {
            var configVehicle = ConfigData.Inst.GetVehicle(VehicleID);
            if (configVehicle != null)
            {
                float vehicleLevel = ConfigItem.ParseLevel(VehicleID);
                // The level enters squared, so level 3 gives 9 times VehicleRepairLevelModifier;
                // the config base health times VehicleRepairHealthModifier is added to that.
                // Returns 0 when the config vehicle is missing.
                return vehicleLevel*ConfigConsts.Inst.VehicleRepairLevelModifier*vehicleLevel + configVehicle.Health*ConfigConsts.Inst.VehicleRepairHealthModifier;
            }
            return 0;
        }
    }
    
    public float RepairTimeToNext { get
    {
        // Time left minus the time for every point after the next one. Continuing the TrueHealth
        // example: 65 - 10 * (7 - 1) = 5 seconds until the vehicle reaches 94.
        return Mathf.Max(0, TotalRepairTimeLeft - OnePointRepairTime*(TrueRepairAmount - 1));
    } }


    public bool IsHQ()
    {
        if (String.IsNullOrEmpty(m_vehicleId))
            return false;

        ConfigVehicle configVeh = ConfigData.Inst.GetVehicle(m_vehicleId);
        // An empty VehicleID gives false; otherwise the config vehicle decides.
        return configVeh.IsHQ();
    }

    public bool IsActive()
    {
        // Active means some convoy driver's IDVehicle equals this vehicle's unique ID; the scan
        // stops at the first match.
        for (int i = 0; i < StateConvoy.Inst.Drivers.Count; ++i)
        {
            StateDriver driver = StateConvoy.Inst.Drivers[i];
            if (driver.IDVehicle == m_id) return true;
        }
        return false;
    }

    public int GetDriverSlot( )
    {
        for (int i = 0; i < StateConvoy.Inst.Drivers.Count; ++i)
        {
            StateDriver driver = StateConvoy.Inst.Drivers[i];
            // Returns the index in StateConvoy's driver list, or -1 when no driver uses this
            // vehicle.
            if (driver.IDVehicle == m_id) return i;
        }
        return -1;
    }

    public void InitVehicle( string vehicleID, string weaponID, string abilityID )
    {
		m_vehicleId = vehicleID;
        // Builds the slots first so that slot 0's weapon list and slot 1's ability list exist; a
        // null or empty ability ID leaves the ability list empty.
        CreateEmptyVehicle();
		AllSlots[0].Weapon.Add( weaponID );
        if (abilityID!= null && abilityID != string.Empty)
		    AllSlots[1].Ability.Add( abilityID );        
	}


    /// <summary>
    /// Passing null keeps the current VehicleID. Missing slots are appended and missing lists
    /// created, so calling it again keeps any entries already present.
    /// </summary>
    public void CreateEmptyVehicle(string vehID = null)
    {
        if (vehID != null)
        {
            m_vehicleId = vehID;
        }

        // always two slots allocated at the beginning
        if (m_slots.Count < 1)
        {
            m_slots.Add(new StateVehicleSlots());            
        }
        m_slots[0].CreateEmptyWeapon();

        if (m_slots.Count < 2)
        {
            m_slots.Add(new StateVehicleSlots());
        }
        m_slots[1].CreateEmptyAbility();
    }

    public void CreateVehicle(string ID, string vehID, List<StateVehicleSlots> slots)
	{
		m_id 		= ID;
		m_vehicleId = vehID;
        // Stores the caller's list object itself, not a copy, so later changes to that list show
        // in this vehicle.
        m_slots     = slots;
    }
    

    public int CompareTo(StateVehicle that)
    {
        // A null argument sorts before any vehicle, and if either config is missing the two
        // compare equal. Otherwise the lower SortingOrder comes first, and ties fall back to
        // string.Compare of the config IDs.
        if (that == null) { return 1; }

        ConfigVehicle thisCVe = ConfigData.Inst.GetVehicle(this.VehicleID);
        ConfigVehicle thatCVe = ConfigData.Inst.GetVehicle(that.VehicleID);
        
        if (thisCVe == null || thatCVe == null) { return 0; }
        
        if (thisCVe.SortingOrder > thatCVe.SortingOrder) { return 1; }
        if (thisCVe.SortingOrder < thatCVe.SortingOrder) { return -1; }
        
        return string.Compare(thisCVe.ID, thatCVe.ID);
    }

    public void SetEquipedWeapon(string wpnID)
    {
        // Writes into the first slot that has a weapon list, adding or overwriting entry 0, and
        // then stops; if no slot has a list, nothing changes.
        foreach (var slot in this.AllSlots)
        {
            if (slot.Weapon == null) continue; // strange because should always be initialized
            if (slot.Weapon.Count == 0)
            {
                slot.Weapon.Add(wpnID);
            }
            else
            {
                slot.Weapon[0] = wpnID;
            }
            return;
        }
    }
    
    public string GetEquipedWeapon()
    {
        // Skips slots without a usable first entry and returns the first non-empty one, or null.
        foreach (var slot in this.AllSlots)
        {
            if (slot.Weapon == null || slot.Weapon.Count == 0 || slot.Weapon[0] == string.Empty) continue; // strange because should always be initialized
            return slot.Weapon[0];
        }
        return null;
    }
    
    public void SetEquipedAbility(string abiID)
    {
        // Same rule as SetEquipedWeapon, applied to ability lists.
        foreach (var slot in this.AllSlots)
        {
            if (slot.Ability == null) continue; // strange because should always be initialized
            if (slot.Ability.Count == 0)
            {
                slot.Ability.Add(abiID);
            }
            else
            {
                slot.Ability[0] = abiID;
            }
            return;
        }
    }
    
    public string GetEquipedAbility()
    {
        // Mirrors GetEquipedWeapon for abilities; returns null when no slot has a first ability.
        foreach (var slot in this.AllSlots)
        {
            if (slot.Ability == null || slot.Ability.Count == 0 || slot.Ability[0] == string.Empty) continue; // strange because should always be initialized
            return slot.Ability[0];
        }
        return null;
    }


    #region Notifications
    /// <summary>
    /// missingResources is set even when the result is false.
    /// </summary>
    public bool NewWeaponAvailable(out bool missingResources)
    {
        missingResources = false;

        // is there a NEW wpn?
        var sortedWeapons = GetSortedWeaponList();
        // Takes the lowest-MinimumLevel candidate from GetSortedWeaponList; an empty list gives
        // false.
        ConfigWeapon topWpn = sortedWeapons.Count > 0 ? sortedWeapons[0] : null;
        if (topWpn != null)
        {
            // weapon exists?
            string wpn = ConfigItem.ParseBaseID(topWpn.ID);
            if (!string.IsNullOrEmpty(wpn))
            {
                // can be built / upgraded?
                ConfigItem.ItemState state = ConfigItem.GetItemState(wpn, out _, out _, out _, out _);
                // True when building or upgrading lacks resources and the item is not locked.
                missingResources = (state & (ConfigItem.ItemState.BuildMissingRes | 
                                             ConfigItem.ItemState.UpgradeMissingRes))            != 0 
                                   && 
                                   (state & ConfigItem.ItemState.Locked)   == 0;
                
                // Any of build, upgrade or collect being allowed, while the item is not locked,
                // counts as new.
                if ((state & (ConfigItem.ItemState.CanBuild | 
                              ConfigItem.ItemState.CanUpgrade | 
                              ConfigItem.ItemState.CanCollect)) != 0      && 
                     (state & ConfigItem.ItemState.Locked)     == 0
                   )
                {
                    return true;
                }
            }
        }

        return false;
    }

    // returns baseID so that we can open the card for it
    public string WeaponCollectable()
    {
        // is there a NEW wpn?
        var sortedWeapons = GetSortedWeaponList();
        ConfigWeapon topWpn = sortedWeapons.Count > 0 ? sortedWeapons[0] : null;
        if (topWpn != null)
        {
            // weapon exists?
            string wpn = ConfigItem.ParseBaseID(topWpn.ID);
            if (!string.IsNullOrEmpty(wpn))
            {
                // can be bought with credits?
                string abtestGroup;
                string salesheetID;
                ConfigItem.ItemState state = ConfigItem.GetItemState(wpn, out _, out _, out abtestGroup, out salesheetID);
                // Returns the base ID only when the item is collectable, not locked, and has a
                // non-empty abtestGroup and salesheetID; otherwise null.
                if ((state & ConfigItem.ItemState.CanCollect) != 0
                     &&
                     (state & ConfigItem.ItemState.Locked) == 0
                     &&
                     !string.IsNullOrEmpty(abtestGroup) && !string.IsNullOrEmpty(salesheetID))
                {
                    return wpn;
                }
            }
        }

        return null;
    }


    /*
     * BTW, this returns only the top single weapon, not the whole chain/branch
     */
    private List<ConfigWeapon> GetSortedWeaponList()
    {
        // get all the weapons sorted (from best to worse)
        ConfigVehicle cv = ConfigData.Inst.GetVehicle(this.VehicleID);
        // Candidates share the vehicle's config Size and have IDs ending in ".1". They are sorted
        // by ascending MinimumLevel of their item config, so index 0 has the lowest level.
        // List.Sort is not stable, so items with equal levels may come in any order.
        List <ConfigWeapon> weapons = ConfigData.Inst.Weapons.FindAll(cw => cw.Size == cv.Size && cw.ID.EndsWith(".1"));
        weapons.Sort(
            (cwa, cwb) =>
            {
                var wpna = ConfigData.Inst.GetItem(cwa.ID);
                var wpnb = ConfigData.Inst.GetItem(cwb.ID);
                
                if (wpna.MinimumLevel < wpnb.MinimumLevel) return -1;
                return wpna.MinimumLevel == wpnb.MinimumLevel ? 0 : 1;
            }
            );

        return weapons;
    }


    /// <summary>
    /// Same checks as NewWeaponAvailable, applied to the top entry of GetSortedAbilityList.
    /// </summary>
    public bool NewAbilityAvailable(out bool missingResources)
    {
        missingResources = false;

        // is there a NEW abi?
        var sortedAbilities = GetSortedAbilityList();
        ConfigAbility              topAbi = sortedAbilities.Count > 0 ? sortedAbilities[0] : null;
        if (topAbi != null)
        {
            // ability exists?
            string abi = ConfigItem.ParseBaseID(topAbi.ID);
            if (!string.IsNullOrEmpty(abi))
            {
                // can be built / upgraded?
                ConfigItem.ItemState state = ConfigItem.GetItemState(abi, out _, out _, out _, out _);
                missingResources = (state & (ConfigItem.ItemState.BuildMissingRes | 
                                             ConfigItem.ItemState.UpgradeMissingRes))            != 0 
                                   && 
                                   (state & ConfigItem.ItemState.Locked)   == 0;

                if ((state & (ConfigItem.ItemState.CanBuild | ConfigItem.ItemState.CanUpgrade | ConfigItem.ItemState.CanCollect)) != 0 
                   && (state & ConfigItem.ItemState.Locked) == 0)
                {
                    return true;
                }
            }
        }

        return false;
    }

    // returns baseID so that we can open the card for it
    public string AbilityCollectable()
    {
        // is there a NEW abi?
        var sortedAbilities = GetSortedAbilityList();
        ConfigAbility              topAbi = sortedAbilities.Count > 0 ? sortedAbilities[0] : null;
        if (topAbi != null)
        {
            // ability exists?
            string abi = ConfigItem.ParseBaseID(topAbi.ID);
            if (!string.IsNullOrEmpty(abi))
            {
                // can be bought with credits?
                string abtestGroup;
                string salesheetID;
                // Same rule as WeaponCollectable, applied to abilities.
                ConfigItem.ItemState state = ConfigItem.GetItemState(abi, out _, out _, out abtestGroup, out salesheetID);
                if ((state & ConfigItem.ItemState.CanCollect) != 0
                     &&
                     (state & ConfigItem.ItemState.Locked) == 0
                     &&
                     !string.IsNullOrEmpty(abtestGroup) && !string.IsNullOrEmpty(salesheetID))
                {
                    return abi;
                }
            }
        }

        return null;
    }


    /*
     * BTW, this returns only the top single item, not the whole chain/branch
     */
    private List<ConfigAbility> GetSortedAbilityList()
    {
        // get all the weapons sorted (from best to worse)
        ConfigVehicle cv = ConfigData.Inst.GetVehicle(this.VehicleID);
        // Same filter and ascending MinimumLevel sort as GetSortedWeaponList, over config
        // abilities; the local named weapons holds abilities.
        List <ConfigAbility>       weapons = ConfigData.Inst.Abilities.FindAll(ca => ca.Size == cv.Size && ca.ID.EndsWith(".1"));
        weapons.Sort(
            (cwa, cwb) =>
            {
                var wpna = ConfigData.Inst.GetItem(cwa.ID);
                var wpnb = ConfigData.Inst.GetItem(cwb.ID);
                
                if (wpna.MinimumLevel < wpnb.MinimumLevel) return -1;
                return wpna.MinimumLevel == wpnb.MinimumLevel ? 0 : 1;
            }
            );

        return weapons;
    }
    #endregion
}
