using UnityEngine;

/// <summary>
/// Sells an item at the convoy's current node: it checks the node is a city, queues the request,
/// then removes the items and credits coins locally at the market's buying price.
/// </summary>
public class GameSellItemCommand : GameCommand
{
	private string m_resourceID;
	private int m_amount;

	private GameSellItemCommand(string resourceID, int amount)
	{
		m_resourceID = resourceID;
		m_amount     = amount;
	}
	
	public static bool DoIt(string resourceID, int amount)
	{
		GameSellItemCommand cmd = new GameSellItemCommand(resourceID, amount);
		if (!Verify())
			return false;

		if (!GameCommandQueue.Instance.Enqueue(cmd))
			return false;

		// From here the command is already queued and the items are removed first, so returning
		// false does not undo either.
		bool success = false;
		StateData.Inst.RemoveItem(resourceID, amount);
		StateMarketNode marketNode = StateMarket.Inst.FindNode(StateConvoy.Inst.CurrentNode);
		DebugUtils.DevAssert(marketNode != null, "marketNode null selling at node " 
														+ StateConvoy.Inst.CurrentNode);
		if (marketNode != null)
		{
			StateMarketInfo info = marketNode.GetMarketInfo(resourceID);
			DebugUtils.DevAssert(info != null, "info null");
			if (info != null)
			{
				// Credit is buying price times amount; at a price of 12 and an amount of 3 the
				// wallet gains 36 coins.
				StateWallet.Inst.Coins += info.BuyingPrice*amount;

				StateData.Inst.TryCompleteClientTask("tk_sell_item." + resourceID);
				UIMapEvents.NotifyUpdateInventory();
				
				AnalyticsHub.LogSellItem(StateConvoy.Inst.CurrentNode, resourceID, amount, 
											info.BuyingPrice, info.BuyingPriceFactor);

				success = true;
			}
		}
		return success;
	}

	public override bool OnRequest(int seqId)
	{
		m_seq = seqId;
		m_cmdString = "\"cmd\": \"sellItem\"," + 
						"\"id\": \"" + m_resourceID + "\"," + 
						"\"amount\": " + m_amount;
		if (!Verify())
			return false;

		return true;
	}

	public override bool OnResponse(Boomlagoon.JSON.JSONObject jobj)
	{
		return true;
	}

	public static bool Verify()
	{
		StateData data = StateManager.Instance.StateData;
		ConfigMap configMap = ConfigManager.Instance.ConfigMap;

		ConfigNode node = configMap.FindNode(data.Convoy.CurrentNode);
		DebugUtils.DevAssert(node != null, "config node not found");

		// A missing node or any node type other than City rejects the sale, both in DoIt and when
		// the request is built.
		if (node == null || node.NodeType != NodeType.City)
			return false;
			
		return true;
	}
}
