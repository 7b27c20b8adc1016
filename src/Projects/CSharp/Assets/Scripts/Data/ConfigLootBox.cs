/*
 * Holds a loot box entry with up to three item IDs and amounts, and totals the coins the box
 * grants.
 */
using LitJson;
using System;

[System.Serializable]
public class ConfigLootBox : ConfigIfc
{
	string m_iD;
	string m_itemID_1;
	int m_itemAmount_1;
	string m_itemID_2;
	int m_itemAmount_2;
	string m_itemID_3;
	int m_itemAmount_3;

    public ConfigLootBox()
    {
    }

	public string ID
	{
		get { return m_iD; }
	}

	public string ItemID_1
	{
		get { return m_itemID_1; }
	}

	public int ItemAmount_1
	{
		get { return m_itemAmount_1; }
	}

	public string ItemID_2
	{
		get { return m_itemID_2; }
	}

	public int ItemAmount_2
	{
		get { return m_itemAmount_2; }
	}

	public string ItemID_3
	{
		get { return m_itemID_3; }
	}

	public int ItemAmount_3
	{
		get { return m_itemAmount_3; }
	}

	/// <summary>
	/// Adds the amount of each slot whose ID equals UIPaths.ItemCoins and skips null or empty IDs.
	/// For example, slots holding coins 50, another item 3 and coins 20 give 70, and a box with no
	/// coin slot gives 0.
	/// </summary>
	public int GetAmountCoins()
	{
		int amount = 0;
        if (!string.IsNullOrEmpty(m_itemID_1) && m_itemID_1.Equals(UIPaths.ItemCoins))
        {
			amount += m_itemAmount_1;
        }

        if (!string.IsNullOrEmpty(m_itemID_2) && m_itemID_2.Equals(UIPaths.ItemCoins))
        {
			amount += m_itemAmount_2;
        }

        if (!string.IsNullOrEmpty(m_itemID_3) && m_itemID_3.Equals(UIPaths.ItemCoins))
        {
			amount += m_itemAmount_3;
        }

		return amount;
	}
}
