/*
 * Upgrades a production point of interest by one level. DoIt checks that the uid exists and queues
 * the request. It then raises the level locally and refills the stored amount to the new level's
 * capacity. It also removes the cost item and maxPremium from the inventory and logs the upgrade.
 * Finally it offers the client task named after the production id for completion, while OnResponse
 * does nothing.
 */
using UnityEngine;

using Boomlagoon.JSON;

public class GameUpgradeProductionByUid : GameCommand
{
    private string m_uid;
    private int m_maxPremium;
    private GameUpgradeProductionByUid(string uid, int maxPremium)
    {
        m_uid = uid;
        m_maxPremium = maxPremium;
    }

    /// <summary>
    /// cri gives the resource and amount removed locally; it is not part of the request sent to the
    /// server.
    /// </summary>
    public static bool DoIt(string uid, ConfigRecipeItem cri, int maxPremium = 0)
    {
        GameUpgradeProductionByUid command = new GameUpgradeProductionByUid(uid, maxPremium);

        if (!command.Verify())
        {
            return false;
        }
        
        if (!GameCommandQueue.Instance.Enqueue(command))
        {
            return false;
        }

        bool ok = false;

        StatePOI poi = StatePointsOfInterest.Inst.FindByUID(uid);
        DebugUtils.DevAssert(poi != null, "statePOI null");
        DebugUtils.DevAssert(poi.POIType == POIType.production, "not production node");
        DebugUtils.DevAssert(cri != null, "cri null");
        if(poi != null && poi.POIType == POIType.production && cri != null)
        {
            poi.Level++;
            // The config is read after Level is incremented, so the refill uses the upgraded
            // level's MaxCapacity.
            ConfigProduction cp = ConfigManager.Instance.ConfigData.GetProduction(poi.ProductionID, poi.Level, true);
            poi.AmountAtTS = StateManager.Instance.GetServerTS();
            poi.Amount = cp.MaxCapacity;
            
            // Subtract resources
            StateInventory.Inst.RemoveItemInternal(cri.m_resourceID, cri.m_amount);
			int usedCoins = 0;
			// Only a cost paid in coins is logged as usedCoins; any other resource logs 0.
			if(cri.m_resourceID == UIPaths.ItemCoins)
			{
				usedCoins = cri.m_amount;
			}
            StateInventory.Inst.RemoveItemInternal(UIPaths.ItemPremium, maxPremium);

			AnalyticsHub.LogUpgradeProduction(poi.NodeID, poi.ProductionID, poi.Level, usedCoins, maxPremium);

            ok = true;
        }

        StateData.Inst.TryCompleteClientTask("tk_upgrade_production." + poi.ProductionID);

        return ok;
    }
    
    public override bool OnRequest(int seqId)
    {
        m_seq = seqId;
        m_cmdString = "\"cmd\": \"upgradeProductionByUid\", " +
             "\"productionUid\": \"" + m_uid + "\"," +
            "\"maxPremium\": " + m_maxPremium;
        return true;
    }
    
    public override bool OnResponse(JSONObject jobj)
    {
        return true;
    }
    
    private bool Verify()
    {
        StatePOI poi = StatePointsOfInterest.Inst.FindByUID(m_uid);
        if (poi == null)
        {
            return false;
        }

        return true;
    }
}
