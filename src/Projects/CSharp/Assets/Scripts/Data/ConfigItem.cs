/*
 * Holds one item's read-only configuration: type, prices, icons, minimum player level, text and
 * inventory limit. Static helpers work on IDs made of a base plus a level, such as "tank.3", and
 * ParseBaseID and ParseLevel split such IDs at the first dot. GetItemState combines the player's
 * inventory, the crafting queue and the recipe configuration into a set of ItemState flags. The
 * flags tell whether the item is owned or installed, and whether its next level can be built or
 * upgraded, is in progress, can be collected, or is locked.
 */
using LitJson;
using System;
using UnityEngine;

[System.Serializable]
public class ConfigItem : ConfigIfc
{
    /// <summary>
    /// The values are bit flags, so several states combine in one value. For example, an owned and
    /// installed item whose next level is affordable but needs a higher player level gives Have |
    /// Installed | CanUpgrade | Locked.
    /// </summary>
    [Flags]
    public enum ItemState
    {
        None		    = 0,
        Have		    = 1,
        Installed		= 1 << 1,
        BuildMissingRes    = 1 << 2,
        CanBuild		    = 1 << 3,
        UpgradeMissingRes  = 1 << 4,
        CanUpgrade	    = 1 << 5,
        InProgress	    = 1 << 6,
        CanCollect	    = 1 << 7,
        Locked              = 1 << 8
    }

    /// <summary>
    /// GetItemState only probes levels up to this number, so a level above 99 is never found.
    /// </summary>
    public const int HackMaxLevel = 99;

    string m_ID;
    int m_basePrice;
    float m_premiumPrice;
    string m_inventoryIcon;
    string m_inventoryIconSmall;
    int m_minimumLevel;
    string m_text;
    string m_description;
    int m_inventoryLimit;
    ItemType m_type = ItemType.Invalid;

    public ConfigItem()
    {
    }

    public string ID
    {
        get{ return m_ID; }
    }

    public ItemType Type
    {
        get{ return m_type; }
    }

    public int BasePrice
    {
        get{ return m_basePrice; }
    }

    public float PremiumPrice
    {
        get{ return m_premiumPrice; }
    }

    public string InventoryIcon
    {
        get{ return m_inventoryIcon; }
    }

    public string InventoryIconSmall
    {
        get{ return m_inventoryIconSmall; }
    }

    public int MinimumLevel
    {
        get{ return m_minimumLevel; }
    }

    public string Text
    {
        get{ return m_text; }
    }

    public string Description
    {
        get{ return m_description; }
    }

    public int InventoryLimit
    {
        // A stored limit of 0 reads as int.MaxValue, so zero means no limit rather than none
        // allowed.
        get { return m_inventoryLimit == 0 ? int.MaxValue : m_inventoryLimit; }
    }

    /// <summary>
    /// Returns the ID up to and including the first dot, so "tank.3" gives "tank.". An ID with no
    /// dot gets a dot appended, so "tank" also gives "tank.", and null gives null. A level number
    /// can then be appended directly to the result.
    /// </summary>
    public static string ParseBaseID(string item)
    {
        if (item == null)
            return null;

        int index = item.IndexOf(".");
        if (index < 0)
            return item + ".";

        return item.Substring(0, index + 1);
    }

    /// <summary>
    /// Parses everything after the first dot as an int, so "tank.3" gives 3.
    /// </summary>
    public static int ParseLevel(string item)
    {
        if (!string.IsNullOrEmpty(item))
        {
            int index = item.IndexOf(".");
            if (index != -1)
            {
                // int.Parse throws when the suffix is not a whole number, as with "a.1.2" or an
                // empty suffix like "a.".
                return int.Parse(item.Substring(index + 1, item.Length - index - 1));
            }
        }

        // A null or empty ID, or an ID without a dot, fails a development assertion and yields
        // level 0.
        DebugUtils.DevAssert(false, "level didn't parse");
        return 0;
    }

    /// <summary>
    /// baseResID must already end in the dot, as ParseBaseID returns it, because level numbers are
    /// appended to it directly. All four out values start as null. currentItemID is set only when
    /// some level is owned. upgradeItemID, recipeID and recipeUID are set only when a craft in
    /// progress or a recipe exists for the next level.
    /// </summary>
    public static ItemState GetItemState(string baseResID, out string currentItemID, out string upgradeItemID, out string recipeID, out string recipeUID)
    {
        ItemState state = ItemState.None;
        int currentLevel = -1;
        currentItemID = null;
        upgradeItemID = null;
        recipeID = null;
        recipeUID = null;

        // The loop checks every level from 1 to 99 without stopping, so the highest owned level
        // wins. For example, owning levels 1 and 3 gives currentLevel 3.
        for (int i = 1; i <= HackMaxLevel; ++i)
        {
            if (StateInventory.Inst.GetAmount(baseResID + i) > 0)
            {
                currentItemID = baseResID + i;
                currentLevel = i;

                state |= ItemState.Have;
                // Installed is set if any owned level is in use, not only the highest one.
                if (StateInventory.Inst.GetUsed(baseResID + i) > 0)
                {
                    state |= ItemState.Installed;
                }
            }
        }

        // When nothing is owned, level 1 is checked first in the crafting queue and then among the
        // recipes.
        if ((state & ItemState.Have) == 0)
        {
            //attempt a build
            StateRecipe recipeInProgress = StateCrafting.Inst.FindRecipeByOutput(baseResID + 1);
            if (recipeInProgress != null)
            {
                //build in progress
                upgradeItemID = baseResID + 1;
                recipeID = recipeInProgress.RecipeID;
                recipeUID = recipeInProgress.UID;

                // A remaining time of zero or less means the craft has finished and is waiting to
                // be collected.
                if (recipeInProgress.TrueFinishedIn <= 0)
                {
                    state |= ItemState.CanCollect;
                }
                else
                {
                    state |= ItemState.InProgress;
                }
            }
            else
            {
                //retrieve the recipe
                ConfigRecipe recipe = ConfigRecipe.FindRecipeByOutput(baseResID + 1);
                // If there is no recipe for level 1, the state stays None and every out value
                // stays null.
                if (recipe != null)
                {
                    upgradeItemID = baseResID + 1;
                    recipeID = recipe.ID;
                    // CanCraft decides between CanBuild and BuildMissingRes.
                    if (recipe.CanCraft())
                    {
                        state |= ItemState.CanBuild;
                    }
                    else
                    {
                        state |= ItemState.BuildMissingRes;
                    }
                }
            }
        }
        else
        {
            //attempt an upgrade - this will be mutually exclusive with the build
            StateRecipe recipeInProgress = StateCrafting.Inst.FindRecipeByOutput(baseResID + (currentLevel + 1).ToString());
            // The same check runs for the level after the highest owned one; if level 3 is owned,
            // level 4 is checked. Because the build path and the upgrade path exclude each other,
            // a build and an upgrade are never reported together.
            if (recipeInProgress != null)
            {
                //upgrade in progress
                upgradeItemID = baseResID + (currentLevel + 1).ToString();
                recipeID = recipeInProgress.RecipeID;
                recipeUID = recipeInProgress.UID;

                if (recipeInProgress.TrueFinishedIn <= 0)
                {
                    state |= ItemState.CanCollect;
                }
                else
                {
                    state |= ItemState.InProgress;
                }
            }
            else
            {
                //retrieve the recipe
                ConfigRecipe recipe = ConfigRecipe.FindRecipeByOutput(baseResID + (currentLevel + 1));
                // If the next level has no recipe, only Have, and possibly Installed, stay set.
                if (recipe != null)
                {
                    upgradeItemID = baseResID + (currentLevel + 1).ToString();
                    recipeID = recipe.ID;
                    if (recipe.CanCraft())
                    {
                        state |= ItemState.CanUpgrade;
                    }
                    else
                    {
                        state |= ItemState.UpgradeMissingRes;
                    }
                }
            }
        }

        // Locked is added on top of the other flags when the item for the next level needs a
        // higher player level than StateData.Inst.Level. This check runs only when upgradeItemID
        // was set.
        if (upgradeItemID != null)
        {
            ConfigItem upgradeItem = ConfigData.Inst.GetItem(upgradeItemID);
            if (upgradeItem.MinimumLevel > StateData.Inst.Level)
            {
                state |= ItemState.Locked;
            }
        }

        return state;
    }

}
