/*
 * Refills the convoy's fuel to the maximum for premium currency. DoIt queues the request, charges
 * the wallet and sets the fuel locally, and OnResponse only refreshes the inventory UI.
 */
using UnityEngine;


using Boomlagoon.JSON;

public class GameUsePremiumForFuelCommand : GameCommand
{
    private GameUsePremiumForFuelCommand()
    {
    }

    public static bool DoIt()
    {
        GameUsePremiumForFuelCommand command = new GameUsePremiumForFuelCommand();

        if (!command.Verify())
        {
            return false;
        }
        
        if (!GameCommandQueue.Instance.Enqueue(command))
        {
            return false;
        }

        int fuelNeeded = ConfigConsts.Inst.MaxFuel - StateData.Inst.Convoy.Fuel;
        // The cost is the missing fuel times the factor, rounded up. With MaxFuel 100 and Fuel 70,
        // 30 units at factor 0.5 cost 15, and at factor 0.55 give 16.5, which becomes 17.
        int cost = Mathf.CeilToInt(ConfigConsts.Inst.PremiumFuelCostFactor * fuelNeeded);

        StateData.Inst.Wallet.Premium -= cost;
        StateData.Inst.Convoy.Fuel = ConfigConsts.Inst.MaxFuel;

        AnalyticsHub.LogUsePremiumForFuel(cost);

        return true;
    }

    public override bool OnRequest(int seqId)
    {
        m_seq = seqId;
        m_cmdString = "\"cmd\": \"usePremiumForFuel\"";

        if (!Verify())
        {
            return false;
        }

        return true;
    }
    
    public override bool OnResponse(JSONObject jobj)
    {
        UIMapEvents.NotifyUpdateInventory();
        return true;
    }
    
    private bool Verify()
    {
        return true;
    }
}
