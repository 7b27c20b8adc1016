using System;
using System.Collections.Generic;

[Serializable]
public class StateMarketInfo
{
	private string m_itemId;
	private int m_buyingPrice;
	private float m_buyingPriceFactor;
	private float m_weatherPriceFactor;

	public StateMarketInfo(string itemId)
	{
		m_itemId = itemId;
	}

	public string ItemID			{ get { return m_itemId; } }
	public int BuyingPrice			{ get { return m_buyingPrice; } }
	public float BuyingPriceFactor	{ get { return m_buyingPriceFactor; } }
	public float WeatherPriceFactor	{ get { return m_weatherPriceFactor; } }

	public void Set(int buyingPrice, float buyingPriceFactor, float weatherPriceFactor)
	{
		m_buyingPrice = buyingPrice;
		m_buyingPriceFactor = buyingPriceFactor;
		m_weatherPriceFactor = weatherPriceFactor;
	}
}

// what a city's market pays for each item
[Serializable]
public class StateMarketNode
{
	private string m_nodeId;
	private List<StateMarketInfo> m_infos = new List<StateMarketInfo>();

	public StateMarketNode(string nodeId)
	{
		m_nodeId = nodeId;
	}

	public string NodeID { get { return m_nodeId; } }

	public StateMarketInfo GetMarketInfo(string itemId)
	{
		return m_infos.Find(i => i.ItemID == itemId);
	}

	public void SetMarketInfo(string itemId, int buyingPrice, int sellingPrice, float buyingPriceFactor, float sellingPriceFactor, float weatherPriceFactor, int lastSeenStormTS)
	{
		StateMarketInfo info = GetMarketInfo(itemId);
		if (info == null)
		{
			info = new StateMarketInfo(itemId);
			m_infos.Add(info);
		}
		info.Set(buyingPrice, buyingPriceFactor, weatherPriceFactor);
	}

	// best paid first
	public List<StateMarketInfo> GetBestMarketInfos()
	{
		List<StateMarketInfo> infos = new List<StateMarketInfo>(m_infos);
		infos.Sort((a, b) => b.BuyingPrice.CompareTo(a.BuyingPrice));
		return infos;
	}
}

// the markets, from the server's getFullMarketInfo
[Serializable]
public class StateMarket
{
	private List<StateMarketNode> m_nodes = new List<StateMarketNode>();

	public static StateMarket Inst { get { return StateManager.Instance.Market; } }

	public StateMarketNode FindNode(string nodeId)
	{
		return m_nodes.Find(n => n.NodeID == nodeId);
	}

	public StateMarketNode FindNodeOrNew(string nodeId)
	{
		StateMarketNode node = FindNode(nodeId);
		if (node == null)
		{
			node = new StateMarketNode(nodeId);
			m_nodes.Add(node);
		}
		return node;
	}
}
