/*
 * Tracks recipes being crafted for the persisted state. Each has a unique ID, a config recipe ID
 * and the server timestamp at which it finishes. StateCrafting holds the list and finds entries by
 * recipe ID, by unique ID, or by an output item through ConfigData.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class StateRecipe
{
	// variables
	private string m_uid;
	private string m_recipeId;
	private int m_finishedAtTS;
	
	// properties
	public string UID 
	{ 
		get 
		{ 
			return m_uid; 
		} 
		set
		{
			m_uid = value;
		}
	}

	public string RecipeID
	{
		get
		{
			return m_recipeId;
		}
		set
		{
			m_recipeId = value;
		}
	}
	
	public int FinishedAtTS 
	{ 
		get 
		{ 
			return m_finishedAtTS; 
		} 
		set
		{
			m_finishedAtTS = value;
		}
	}
	
	/// <summary>
	/// Seconds left against the server clock; for example, finishing at 1000 with server time 940
	/// gives 60. The value turns negative once the time has passed.
	/// </summary>
	public int TrueFinishedIn
	{
		get
		{
			return m_finishedAtTS - StateManager.Instance.GetServerTS();
		}
	}

	public int RequiredPremium
	{
		get
		{
			return StateData.SecondsToPremium( TrueFinishedIn );
		}
	}
}

[Serializable]
public class StateCrafting
{
	private List<StateRecipe> m_recipes = new List<StateRecipe>();
		
	// properties
	public static StateCrafting Inst { get { return StateManager.Instance.StateData.Crafting; } }
	public List<StateRecipe> Recipes { get { return m_recipes; } }

	// methods
	public StateRecipe FindRecipe( string recipeID )
	{
		return m_recipes.Find( sr => sr.RecipeID == recipeID );
	}
	
	public StateRecipe FindRecipeByUID( string recipeUID )
	{
		return m_recipes.Find( sr => sr.UID == recipeUID );
	}
		
	/// <summary>
	/// Returns the first stored recipe whose config recipe reports a HasOutput count above zero for
	/// itemID, or null when none does.
	/// </summary>
	public StateRecipe FindRecipeByOutput( string itemID )
	{
		foreach ( StateRecipe recipeToCheck in m_recipes )
		{
			ConfigRecipe meta = ConfigData.Inst.GetRecipe( recipeToCheck.RecipeID );
			if ( meta.HasOutput( itemID ) > 0 )
			{
				return recipeToCheck;
			}
		}
	
		return null;
	}
}
