/*
 * Downloads the price data for every market node and writes it into StateMarket, then raises the
 * market UI update event. The reply is laid out by column: nodeIds and itemIds give the two axes.
 * Each of the six per-node arrays holds, at a node's index, an inner array indexed like itemIds.
 * OnResponse walks this grid and makes one SetMarketInfo call per node and item.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class GameGetFullMarketInfoCommand : GameCommand
{
    GameGetFullMarketInfoCommand() {}
    
    public static bool DoIt()
    {
        GameGetFullMarketInfoCommand cmd = new GameGetFullMarketInfoCommand();
        if (!cmd.Verify())
            return false;
        
        if (false == GameCommandQueue.Instance.Enqueue(cmd))
            return false;
        
        return true;
    }
    
    public override bool OnRequest(int seqId)
    {
        m_seq = seqId;
        m_cmdString = @"""cmd"": ""getFullMarketInfo""";
        
        if (!Verify()) return false;
        return true;
    }
    
    public override bool OnResponse(JSONObject jobj)
    {
        // If there is no cmdResponse, or it names another command, all parsing is skipped. The
        // method still returns true.
        if (jobj.ContainsKey("cmdResponse"))
        {
            if (jobj.GetString("cmdResponse") == "getFullMarketInfo")
            {
                // These asserts state the shape the loops below depend on: every key is present,
                // each outer array is as long as nodeIds, and each inner array is as long as
                // itemIds.
                DebugUtils.Assert(jobj.ContainsKey("fullMarketInfo"), "response missing fullMarketInfo");
                JSONObject fullMarketInfo = jobj.GetObject("fullMarketInfo");

                DebugUtils.Assert(fullMarketInfo.ContainsKey("nodeIds"), "response missing nodeIds");
                DebugUtils.Assert(fullMarketInfo.ContainsKey("itemIds"), "response missing itemIds");
                DebugUtils.Assert(fullMarketInfo.ContainsKey("buyingPrices"), "response missing buyingPrices");
                DebugUtils.Assert(fullMarketInfo.ContainsKey("sellingPrices"), "response missing sellingPrices");
                DebugUtils.Assert(fullMarketInfo.ContainsKey("buyingPriceFactors"), "response missing buyingPriceFactors");
                DebugUtils.Assert(fullMarketInfo.ContainsKey("sellingPriceFactors"), "response missing sellingPriceFactors"); 
                DebugUtils.Assert(fullMarketInfo.ContainsKey("buyingPriceFactors"), "response missing buyingPriceFactors"); 
                DebugUtils.Assert(fullMarketInfo.ContainsKey("weatherPriceFactors"), "response missing weatherPriceFactors");
                DebugUtils.Assert(fullMarketInfo.ContainsKey("lastSeenStormTSs"), "response missing lastSeenStormTSs");

                JSONArray jarrNodeIds = fullMarketInfo.GetArray("nodeIds");
                JSONArray jarrItemIds = fullMarketInfo.GetArray("itemIds");
                JSONArray jarrBuyingPrices = fullMarketInfo.GetArray("buyingPrices");
                JSONArray jarrSellingPrices = fullMarketInfo.GetArray("sellingPrices");
                JSONArray jarrBuyingPriceFactors = fullMarketInfo.GetArray("buyingPriceFactors");
                JSONArray jarrSellingPriceFactors = fullMarketInfo.GetArray("sellingPriceFactors");
                JSONArray jarrWeatherPriceFactors = fullMarketInfo.GetArray("weatherPriceFactors");
                JSONArray jarrLastSeenStormTSs = fullMarketInfo.GetArray("lastSeenStormTSs");

                DebugUtils.Assert(jarrNodeIds.Length == jarrBuyingPrices.Length, "jarrBuyingPrices.Length");
                DebugUtils.Assert(jarrNodeIds.Length == jarrSellingPrices.Length, "jarrSellingPrices.Length");
                DebugUtils.Assert(jarrNodeIds.Length == jarrBuyingPriceFactors.Length, "jarrBuyingPriceFactors.Length");
                DebugUtils.Assert(jarrNodeIds.Length == jarrSellingPriceFactors.Length, "jarrSellingPriceFactors.Length");
                DebugUtils.Assert(jarrNodeIds.Length == jarrWeatherPriceFactors.Length, "jarrWeatherPriceFactors.Length");
                DebugUtils.Assert(jarrNodeIds.Length == jarrLastSeenStormTSs.Length, "jarrLastSeenStormTSs.Length");

                // The node is fetched through FindNodeOrNew using its id string before its items
                // are written. For example, 2 node ids and 3 item ids give 6 SetMarketInfo calls
                // in all.
                for (int iNode = 0; iNode < jarrNodeIds.Length; ++iNode)
                {
                    StateMarketNode node = StateMarket.Inst.FindNodeOrNew(jarrNodeIds[iNode].Str);

                    // Takes row iNode from each of the six columns. This gives six arrays that are
                    // all read at the same item index.
                    JSONArray jarrBuyingPrice = jarrBuyingPrices[iNode].Array;
                    JSONArray jarrSellingPrice = jarrSellingPrices[iNode].Array;
                    JSONArray jarrBuyingPriceFactor = jarrBuyingPriceFactors[iNode].Array;
                    JSONArray jarrSellingPriceFactor = jarrSellingPriceFactors[iNode].Array;
                    JSONArray jarrWeatherPriceFactor = jarrWeatherPriceFactors[iNode].Array;
                    JSONArray jarrLastSeenStormTS = jarrLastSeenStormTSs[iNode].Array;

                    DebugUtils.Assert(jarrBuyingPrice != null && jarrBuyingPrice.Length == jarrItemIds.Length, "buyingPrices.Length");
                    DebugUtils.Assert(jarrSellingPrice != null && jarrSellingPrice.Length == jarrItemIds.Length, "sellingPrices.Length");
                    DebugUtils.Assert(jarrBuyingPriceFactor != null && jarrBuyingPriceFactor.Length == jarrItemIds.Length, "buyingPriceFactors.Length");
                    DebugUtils.Assert(jarrSellingPriceFactor != null && jarrSellingPriceFactor.Length == jarrItemIds.Length, "sellingPriceFactors.Length");
                    DebugUtils.Assert(jarrWeatherPriceFactor != null && jarrWeatherPriceFactor.Length == jarrItemIds.Length, "weatherPriceFactors.Length");
                    DebugUtils.Assert(jarrLastSeenStormTS != null && jarrLastSeenStormTS.Length == jarrItemIds.Length, "lastSeenStormTSs.Length");
                    
                    // jarrItemIds is shared by all nodes, so item index iItem names the same item
                    // in every node's rows.
                    for (int iItem = 0; iItem < jarrItemIds.Length; ++iItem)
                    {
                        // Prices and the storm timestamp are cast to int, which drops any fraction
                        // (12.9 becomes 12). The three factors stay as float.
                        node.SetMarketInfo(jarrItemIds[iItem].Str, (int)jarrBuyingPrice[iItem].Number, (int)jarrSellingPrice[iItem].Number,
                                           (float)jarrBuyingPriceFactor[iItem].Number, (float)jarrSellingPriceFactor[iItem].Number,
                                           (float)jarrWeatherPriceFactor[iItem].Number, (int)jarrLastSeenStormTS[iItem].Number);
                    }
                }
            }
        }
		// This call sits outside every check, so the event fires even when the reply had no
		// cmdResponse or answered another command.
		UIMapEvents.NotifyUpdateMarketInfos();
        return true;
    }
    
    bool Verify()
    {
        return true;
    }
}
