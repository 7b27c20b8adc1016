/*
 * Persists item counts in slots keyed by item ID and routes special IDs elsewhere. Coins and
 * premium go to StateWallet, XP to StateData and fuel to StateConvoy, so these never touch slots
 * or the inventory's Used total. Any other item adjusts Used and its own slot, which is created on
 * first use. FindPreviousLevel reads a ".N" level suffix on item IDs.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class StateInventorySlot
{
	// variables
	private string m_id;
	/// <summary>
	/// -1 is left by the parameterless constructor; the item constructor starts both counts at 0.
	/// </summary>
	private int m_amount = -1;
	private int m_used = -1;
	
	public StateInventorySlot()
	{}
	
	public StateInventorySlot( string itemId )
	{
		m_id = itemId;
		m_amount = 0;
		m_used = 0;
	}

	// properties
	public string ResourceID	{ get { return m_id; } set { m_id = value; } }
	public int Amount			{ get { return m_amount; } }
	public int Used				{ get { return m_used; } set { m_used = value; } }
	
	// methods
	public void Add( int amount )
	{
		m_amount += amount;
		// Clamps at zero, so removing more than is held empties the slot: 5 followed by Add(-8)
		// leaves 0.
		m_amount = Mathf.Max( 0, m_amount );
	}
}

[System.Serializable]
public class StateInventory
{
	// variables
	private int m_capacity = -1;
	private int m_used = -1;
	private List<StateInventorySlot> m_slots = new List<StateInventorySlot>();
	
	// properties
	public int Capacity 		{ get { return m_capacity; } }
	public int Used				{ get { return m_used; } }
	public int Free				{ get { return m_capacity - m_used; } }
	public List<StateInventorySlot> Slots	{ get { return m_slots; } }
	public static StateInventory Inst	{ get { return StateManager.Instance.StateData.Inventory; } }

	// methods
	public StateInventorySlot Find( string itemId )
	{
		return m_slots.Find( s => s.ResourceID == itemId );
	}
	
	/// <summary>
	/// Appends a new zero-count slot when the ID is absent, so the add and remove paths always have
	/// a slot to change.
	/// </summary>
	private StateInventorySlot FindOrCreateSlot( string itemId )
	{
		foreach( StateInventorySlot isSlot in m_slots )
		{
			if ( isSlot.ResourceID == itemId )
			{
				return isSlot;
			}
		}
		
		StateInventorySlot newSlot = new StateInventorySlot( itemId );
		m_slots.Add( newSlot );
		return newSlot;
	}
	
	/// <summary>
	/// Parses the integer after the first dot and steps downward to the nearest lower level that
	/// has a slot: for "x.3" it tries "x.2", then "x.1", then "x.0". Returns null when there is no
	/// dot, the suffix is not an integer, the level is 0, or no lower slot exists.
	/// </summary>
	public StateInventorySlot FindPreviousLevel( string itemId )
	{
		int level = -1;
		int dotPos = itemId.IndexOf( '.' );
		string itemBase = null;
		if ( dotPos != -1 )
		{
			int l;
			if ( int.TryParse( itemId.Substring( dotPos + 1 ), out l ) )
			{
				level = l;
			}
			itemBase = itemId.Substring( 0, dotPos );
		}
		
		if ( level != -1 )
		{
			for ( int i = level - 1; i >= 0; i-- )
			{
				StateInventorySlot slot = Find( itemBase + "." + i.ToString() );
				if ( slot != null )
				{
					return slot;
				}
			}
		}
		
		return null;
	}
	
	public void AddItemInternal( string itemId, int amount )
	{
		if ( itemId.Equals( UIPaths.ItemCoins ) )
		{
			StateWallet.Inst.Coins = StateWallet.Inst.Coins + amount;
			return;
		}
		else if ( itemId.Equals( UIPaths.ItemXP ) )
		{
			StateData.Inst.XP = StateData.Inst.XP + amount;
			return;
		}
		else if ( itemId.Equals( UIPaths.ItemPremium ) )
		{
			StateWallet.Inst.Premium = StateWallet.Inst.Premium + amount;
			return;
		}
		else if ( itemId.Equals( UIPaths.ItemFuel ) )
		{
			StateConvoy.Inst.Fuel = StateConvoy.Inst.Fuel + amount;
			return;
		}
		
		m_used = m_used + amount;
		
		StateInventorySlot slot = FindOrCreateSlot( itemId );
		slot.Add( amount );
	}

	/// <summary>
	/// Special IDs are floored at zero here, while the add path applies no floor.
	/// </summary>
	public void RemoveItemInternal( string itemId, int amount )
	{
		if ( itemId.Equals( UIPaths.ItemCoins ) )
		{
			StateWallet.Inst.Coins = Mathf.Max( 0, StateWallet.Inst.Coins - amount );
			return;
		}
		else if ( itemId.Equals( UIPaths.ItemXP ) )
		{
			StateData.Inst.XP = Mathf.Max( 0, StateData.Inst.XP - amount );
			return;
		}
		else if ( itemId.Equals( UIPaths.ItemPremium ) )
		{
			StateWallet.Inst.Premium = Mathf.Max( 0, StateWallet.Inst.Premium - amount );
			return;
		}
		else if ( itemId.Equals( UIPaths.ItemFuel ) )
		{
			StateConvoy.Inst.Fuel = Mathf.Max( 0, StateConvoy.Inst.Fuel - amount );
			return;
		}

		m_used = m_used - amount;
		
		// Removing an ID that was never stored creates an empty slot for it.
		StateInventorySlot slot = FindOrCreateSlot( itemId );
		slot.Add( -amount );
	}
	
	/// <summary>
	/// Coins, premium and fuel come from their own stores; an ID with no slot reads as 0.
	/// </summary>
	public int GetAmount( string itemId )
	{
		if ( itemId.Equals( UIPaths.ItemCoins ) )
		{
			return StateWallet.Inst.Coins;
		}
		else if ( itemId.Equals( UIPaths.ItemPremium ) )
		{
			return StateWallet.Inst.Premium;
		}
		else if ( itemId.Equals( UIPaths.ItemFuel ) )
		{
			return StateConvoy.Inst.Fuel;
		}

		StateInventorySlot slot = Find( itemId );
		if ( slot == null )
		{
			return 0;
		}
		
		return slot.Amount;
	}

	public int GetUsed( string itemId )
	{
		StateInventorySlot slot = Find( itemId );
		if ( slot == null )
		{
			return 0;
		}
 
		return slot.Used;
	}
	
	public void SetUsed( string itemId, int used )
	{
		StateInventorySlot slot = Find( itemId );
		if ( slot == null )
		{
			return;
		}

		slot.Used = used;
	}
	
	/// <summary>
	/// Sums Used over every slot whose ID contains itemId as a substring, and zeroes each counted
	/// slot when resetUsed is true.
	/// </summary>
	public int GetUsedByBase( string itemId, bool resetUsed = false )
	{
		int used = 0;
		foreach( StateInventorySlot slot in Inst.Slots )
		{
			if ( slot.ResourceID.Contains( itemId ) )
			{
				used += slot.Used;
				if ( resetUsed )
				{
					slot.Used = 0;
				}
			}
		}
		return used;
	}
	
	/// <summary>
	/// Among slots whose ID contains itemId and whose amount is positive, returns the ID with the
	/// highest ConfigItem.ParseLevel; on a tie the first one is kept. Returns null when no slot
	/// qualifies.
	/// </summary>
	public string GetBestItemByBase( string itemId )
	{
		int level = -1;
		string itemReturn = null;
		foreach( StateInventorySlot slot in Inst.Slots )
		{
			if ( slot.ResourceID.Contains( itemId ) && slot.Amount > 0 )
			{
				int l = ConfigItem.ParseLevel( slot.ResourceID );
				if ( l > level )
				{
					level = l;
					itemReturn = slot.ResourceID;
				}
			}
		}
		return itemReturn;
	}
}
