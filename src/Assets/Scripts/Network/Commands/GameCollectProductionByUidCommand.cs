/*
 * Collects produced resources from a production point, chosen by UID. DoIt checks four things: the
 * point exists, it is at the convoy's current node, the amount is positive and the wallet covers
 * the premium cap. It then queues the command and predicts the outcome. It lowers the stored
 * amount, adds the resource, charges the configured purchase cost and tries the matching client
 * task. OnRequest sends the UID, premium cap and amount.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Boomlagoon.JSON;

public class GameCollectProdcutionByUid : GameCommand
{
	string	m_uid;
	int	m_amount;
	int m_maxPremium;

	private GameCollectProdcutionByUid(string uid, int amount, int maxPremium)
	{
		m_uid = uid;
		m_amount = amount;
		m_maxPremium = maxPremium;
	}
	static public bool DoIt(string uid, int amount, int maxPremium = 0)
	{
		GameCollectProdcutionByUid cmd = new GameCollectProdcutionByUid(uid, amount, maxPremium);

		if (!cmd.Verify()) { return false; }

		if (!GameCommandQueue.Instance.Enqueue(cmd)) { return false; }

		StatePOI poi = StatePointsOfInterest.Inst.FindByUID(uid);
		DebugUtils.DevAssert( poi != null, "statePOI null");
		DebugUtils.DevAssert( poi.POIType == POIType.production, "not production node");

		ConfigProduction configProduction = ConfigManager.Instance.ConfigData.GetProduction( poi.ProductionID, poi.Level, true );

		// reset the timer if we are maxed
		int trueAmount = poi.GetTrueAmount();
		// When the stock is at or above capacity, the accumulation timestamp restarts at server
		// time. Example: with 30 held and a capacity of 30, collecting 20 resets the timestamp and
		// leaves 10.
		if( trueAmount >= configProduction.MaxCapacity )
		{
			poi.AmountAtTS = StateManager.Instance.GetServerTS();
		}

		// The amount is clamped at zero. Example: asking for 40 out of 30 leaves 0, and the full
		// 40 is still added to the items below.
		poi.Amount = Mathf.Max( 0, trueAmount - amount );
		StateData.Inst.AddItem( configProduction.ProducedResource, amount );
		StateData.Inst.TryCompleteClientTask( "tk_collect_production." + configProduction.ProducedResource );

		ConfigRecipeItem configRecipeItem = configProduction.GetPurchaseCost();
		int purchaseCoins = 0;
		if( configRecipeItem != null )
		{
			StateInventory.Inst.RemoveItemInternal( configRecipeItem.m_resourceID, configRecipeItem.m_amount );
			if( configRecipeItem.m_resourceID == UIPaths.ItemCoins )
			{
				purchaseCoins = configRecipeItem.m_amount;
			}
		}
		// purchaseCoins stays 0 unless the purchase cost is paid in coins.
		AnalyticsHub.LogCollectProduction( configProduction.ProducedResource, StateConvoy.Inst.CurrentNode, amount, maxPremium, purchaseCoins );
		return true;
	}

	override public bool OnRequest(int seqId)
	{
		m_seq = seqId;
		m_cmdString =
			"\"cmd\": \"collectProductionByUid\"" +
			",\"productionUid\": \"" + m_uid + "\"" +
			",\"maxPremium\": " + m_maxPremium +
			",\"amount\": " + m_amount;

		return true;
	}

	override public bool OnResponse(JSONObject jobj)
	{
		return true;
	}

	private bool Verify()
	{
		StatePOI poi = StatePointsOfInterest.Inst.FindByUID( m_uid);
		if (poi == null) { return false; }
		if (poi.NodeID != StateConvoy.Inst.CurrentNode) { return false; }
		if (m_amount <= 0) { return false; }

		if (m_maxPremium > StateWallet.Inst.Premium ) { return false; }

		return true;
	}

}
