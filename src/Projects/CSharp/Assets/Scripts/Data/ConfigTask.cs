/*
 * Holds a read-only task entry: description, type, location, battle, item and special
 * requirements, and a notification icon. GetItems parses the item requirements as comma-separated
 * resource=amount pairs, and OwnsItems checks them against the player's inventory.
 */
using LitJson;
using System;
using UnityEngine;

[System.Serializable]
public class ConfigTask : ConfigIfc
{
	string m_iD;
	string m_description;
	TaskType m_type;
	string m_location;
	string m_battleReq;
	string m_itemReqs;
	string m_specialReq;
	string m_notificationIcon;

    public ConfigTask()
    {
    }

	public string ID
	{
		get { return m_iD; }
	}

	public string Description
	{
		get { return m_description; }
	}

	public TaskType Type
	{
		get { return m_type; }
	}

	public string Location
	{
		get { return m_location; }
	}

	public string BattleReq
	{
		get { return m_battleReq; }
	}

	public string ItemReqs
	{
		get { return m_itemReqs; }
	}

	public string SpecialReq
	{
		get { return m_specialReq; }
	}

	public string NotificationIcon
	{
		get { return m_notificationIcon; }
	}

	/// <summary>
	/// Null or empty requirements give null rather than an empty array. "a=2, b=1" gives a 2 and b
	/// 1; the ID is trimmed, and int.Parse accepts the spaces around the amount.
	/// </summary>
	public ConfigRecipeItem[] GetItems()
	{
		if (string.IsNullOrEmpty(m_itemReqs))
            return null;

        string[] costArray = m_itemReqs.Split(new char[] {','});
        ConfigRecipeItem[] retval = new ConfigRecipeItem[costArray.Length];
        for (int i = 0; i < costArray.Length; ++i)
        {
            string cost = costArray[i];
            string resID = cost.Substring(0, cost.IndexOf("=")).Trim();
            int amt = int.Parse(cost.Substring(cost.IndexOf("=") + 1));
            retval[i] = new ConfigRecipeItem(resID, amt);
        }
        
        return retval;
	}

	/// <summary>
	/// A task with no item requirements counts as satisfied. Otherwise the inventory must hold
	/// every listed amount.
	/// </summary>
	public bool OwnsItems()
	{
        ConfigRecipeItem[] items = GetItems();
        if (items == null)
            return true;

        foreach (ConfigRecipeItem item in items)
        {
            if (StateInventory.Inst.GetAmount(item.m_resourceID) < item.m_amount)
                return false;
        }
        
        return true;
    }
}
