/*
 * Starts a crafting recipe. DoIt checks the wallet and queues the request. It then applies the
 * result locally without waiting for a reply: it takes maxPremium from the wallet, adds a
 * StateRecipe and removes the recipe's input items. OnResponse does nothing, so the client state
 * comes only from DoIt.
 */
using UnityEngine;

using Boomlagoon.JSON;

public class GameStartRecipeCommand : GameCommand
{
	/// <summary>
	/// Locally created recipes get this prefix on their UID, so recipe "r1" is stored as "HACK_r1".
	/// </summary>
	public static readonly string HackPrefix = "HACK_";
    private string m_recipeID;
    private int    m_maxPremium;

    private GameStartRecipeCommand(string recipeID, int maxPremium)
    {
        m_recipeID = recipeID;
        m_maxPremium = maxPremium;
    }

    public static bool DoIt(string recipeID, int maxPremium)
    {
        GameStartRecipeCommand command = new GameStartRecipeCommand(recipeID, maxPremium);

        if (!command.Verify())
        {
            return false;
        }

        if (!GameCommandQueue.Instance.Enqueue(command))
        {
            return false;
        }

        bool ok = false;

        // The full maxPremium is deducted up front, and the deduction stays in place when the
        // recipe lookup below fails and DoIt returns false.
        StateWallet.Inst.Premium -= maxPremium;

        ConfigRecipe configRecipe = ConfigData.Inst.GetRecipe(recipeID);
        DebugUtils.DevAssert(configRecipe != null, "configRecipe null");
        if (configRecipe != null)
        {
            StateRecipe recipe = new StateRecipe();

            recipe.UID = HackPrefix + recipeID;
            recipe.RecipeID = recipeID;
            // Adding 0.5 before the int cast rounds a positive duration half up: 12.4 gives 12 and
            // 12.5 gives 13.
            recipe.FinishedAtTS = StateManager.Instance.GetServerTS() + (int)(configRecipe.Duration+0.5f);

            StateCrafting.Inst.Recipes.Add(recipe);

            ConfigRecipeItem[] recipeItems = configRecipe.GetInput();
            DebugUtils.DevAssert(recipeItems != null, "recipeItems null");
            if (recipeItems != null)
            {
                foreach (ConfigRecipeItem refundElem in recipeItems)
                {
                    StateData.Inst.RemoveItem(refundElem.m_resourceID, refundElem.m_amount);
                }
                AnalyticsHub.LogStartRecipe(recipeID, maxPremium);
                ok = true;
            }
        }

        return ok;
    }
    
    public override bool OnRequest(int seqId)
    {
        m_seq = seqId;
        m_cmdString = "\"cmd\": \"startRecipe\"" +
            ",\"recipeId\": \"" + m_recipeID + "\"" +
            ",\"maxPremium\": " + m_maxPremium;
        return true;
    }
    
    public override bool OnResponse(JSONObject jobj)
    {
        return true;
    }
    
    private bool Verify()
    {
        // A wallet holding exactly maxPremium passes, and a maxPremium of 0 passes for any
        // non-negative balance.
        if (StateWallet.Inst.Premium < m_maxPremium)
        {
            return false;
        }

        return true;
    }
}
