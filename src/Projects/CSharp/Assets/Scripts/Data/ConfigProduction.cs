/*
 * Holds one read-only production entry: the produced resource, amounts, timing, capacity, level
 * data and two cost strings. GetCostItems parses the upgrade cost as comma-separated
 * resource=amount pairs into ConfigRecipeItem objects, and CanBuildOrUpgrade checks those items
 * against the inventory. GetPurchaseCost parses the collection cost as a single resource=amount
 * pair.
 */
using LitJson;
using System;

[System.Serializable]
public class ConfigProduction : ConfigIfc
{
	string m_iD;
	string m_producedResource;
	string m_collectionCost;
	string m_upgradeCost;
	int m_level = -1;
	int m_productionTime = -1;
	int m_maxCapacity = -1;
	int m_producedAmount = -1;
	int m_minUpgradeLevel = -1;
	int m_upgradeTime = -1;

    public ConfigProduction()
    {
    }

	public string ID
	{
		get { return m_iD; }
	}
	
	public int Level
	{
		get { return m_level; }
	}

	public string ProducedResource
	{
		get { return m_producedResource; }
	}
	
	public int ProductionTime
	{
		get { return m_productionTime; }
	}
	
	public string CollectionCost
	{
		get { return m_collectionCost; }
	}
	
	public int MaxCapacity
	{
		get { return m_maxCapacity; }
	}
	
	public int ProducedAmount
	{
		get { return m_producedAmount; }
	}
	
	public int MinUpgradeLevel
	{
		get { return m_minUpgradeLevel; }
	}
	
	public string UpgradeCost
	{
		get { return m_upgradeCost; }
	}
	
	public int UpgradeTime
	{
		get { return m_upgradeTime; }
	}

	/// <summary>
	/// "wood=5, stone=2" becomes two items, wood 5 and stone 2, with names and amounts trimmed.
	/// m_upgradeCost must not be null. A pair without '=', or with an amount that is not a number,
	/// throws.
	/// </summary>
	public ConfigRecipeItem[] GetCostItems()
	{
		string[] costArray = m_upgradeCost.Split(new char[] {','});
		ConfigRecipeItem[] retval = new ConfigRecipeItem[costArray.Length];
		for (int i = 0; i < costArray.Length; ++i)
		{
			string cost = costArray[i];
			int idx = cost.IndexOf("=");
			
			ConfigRecipeItem item = new ConfigRecipeItem(cost.Substring(0, idx).Trim(),
			                                             int.Parse(cost.Substring(idx + 1, cost.Length - idx - 1).Trim()));
			retval[i] = item;
		}
		
		return retval;
	}

	/// <summary>
	/// "gold=10" gives gold 10. A null or empty cost, or an amount that does not parse as an int,
	/// gives null.
	/// </summary>
	public ConfigRecipeItem GetPurchaseCost()
	{		
		if (null == CollectionCost)
			return null;

		string[] costArray = CollectionCost.Split(new char[] {'='});
        if(costArray.Length == 0 || string.IsNullOrEmpty(costArray[0]))
        {
			return null;
        }
        
        // Expects exactly one '='; the assertion reports any other form.
        DebugUtils.Assert(costArray.Length == 2, "cost?");
		
        int purchaseAmount;
        if(int.TryParse(costArray[1], out purchaseAmount))
        {
            return new ConfigRecipeItem(costArray[0], purchaseAmount);
        }

        return null;
	}

	/// <summary>
	/// Returns false when there is no upgrade cost string. Otherwise it returns true only if the
	/// inventory holds at least each listed amount; for example, "wood=5" needs GetAmount("wood")
	/// to be 5 or more.
	/// </summary>
	public bool CanBuildOrUpgrade()
	{
		if (null == m_upgradeCost)
			return false;

		ConfigRecipeItem[] costItems = GetCostItems();

		foreach (ConfigRecipeItem item in costItems)
		{
			if (StateInventory.Inst.GetAmount(item.m_resourceID) < item.m_amount)
				return false;
		}
		
		return true;
	}
}
