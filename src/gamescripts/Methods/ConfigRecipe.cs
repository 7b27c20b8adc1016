/*
 * Recipe config whose input, prerequisite and output lists are stored as comma-separated
 * "id=amount" strings and parsed into ConfigRecipeItem arrays on each call. CanCraft and
 * GetRequiredPremium compare those items with StateInventory amounts. The typed output getters and
 * FindRecipeByOutput classify or search outputs through ConfigData. Nothing parsed is cached, so
 * every call splits the strings again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ConfigRecipeItem {
	public string				m_resourceID;
	public int					m_amount;
	public ConfigRecipeItem(string resourceID, int amount) {
		m_resourceID = resourceID;
		m_amount = amount;
	}
	/// <summary>
	/// Premium needed to cover the shortfall: amount 5 with 2 held and PremiumPrice 1.5 gives 3 ×
	/// 1.5 = 4.5, rounded up to 5; holding 5 or more gives 0.
	/// </summary>
	public int GetRequiredPremium() {
		ConfigItem item = ConfigData.Inst.GetItem(m_resourceID);
		int delta = Mathf.Max(0, m_amount - StateInventory.Inst.GetAmount(m_resourceID));
		return Mathf.CeilToInt(delta*item.PremiumPrice);
	}
}

[Serializable]
public class ConfigRecipe : ConfigIfc {
	#region members
	string						m_iD;
	string						m_input;
	string						m_prereq;
	string						m_locations;
	int 						m_duration;
	string 						m_output;
	#endregion
	#region properties
	public string ID {
		get { return m_iD; }
	}
	public string Input {
		get { return m_input; }
	}
	public string Prereq {
		get { return m_prereq; }
	}
	public string Locations {
		get { return m_locations; }
	}
	public int Duration {
		get { return m_duration; }
	}
	public string Output {
		get { return m_output; }
	}
	/// <summary>
	/// An empty location list or empty node is valid anywhere; otherwise a plain substring search
	/// runs, so the node matches wherever its text appears in the list.
	/// </summary>
	public bool ValidLocation(string node) {
		if (string.IsNullOrEmpty(m_locations) || string.IsNullOrEmpty(node)) {
			return true;
		}
		return (m_locations.IndexOf(node) != -1);
	}
	#endregion

	/// <summary>
	/// Returns the first output that ConfigData classifies as a vehicle, or null if none is.
	/// </summary>
	public ConfigRecipeItem GetVehicleOutput() {
		ConfigData configData = ConfigData.Inst;
		
		ConfigRecipeItem[] recipeItems = GetOutputs();
		foreach (ConfigRecipeItem recipeItem in recipeItems) {
			if (configData.IsAVehicle(recipeItem.m_resourceID)) {
				return recipeItem;
			}
		}
		return null;
	}
	public ConfigRecipeItem GetWeaponOutput() {
		ConfigData configData = ConfigData.Inst;

		ConfigRecipeItem[] recipeItems = GetOutputs();
		foreach (ConfigRecipeItem recipeItem in recipeItems) {
			if (configData.IsAWeapon(recipeItem.m_resourceID)) {
				return recipeItem;
			}
		}
		return null;
	}
	public ConfigRecipeItem GetAbilityOutput() {
		ConfigData configData = ConfigData.Inst;

		ConfigRecipeItem[] recipeItems = GetOutputs();
		foreach (ConfigRecipeItem recipeItem in recipeItems) {
			if (configData.IsAnAbility(recipeItem.m_resourceID)) {
				return recipeItem;
			}
		}
		return null;
	}
	/// <summary>
	/// Returns the recipe's total output count when itemID is among the outputs, not its position,
	/// and -1 otherwise.
	/// </summary>
	public int HasOutput(string itemID) {
		ConfigRecipeItem[] recipeItems = GetOutputs();
		for (int i = 0, imax = recipeItems.Length; i < imax; ++i) {
			ConfigRecipeItem recipeItem = recipeItems[i];
			if (recipeItem.m_resourceID == itemID) {
				return imax;
			}
		}
		return -1;
	}
	/// <summary>
	/// Chooses the recipe with the fewest outputs that includes itemID: if A yields three items
	/// including it and B yields only it, B wins; ties keep the first one enumerated, and null
	/// means no recipe yields it.
	/// </summary>
	public static ConfigRecipe FindRecipeByOutput(string itemID) {
		int lastValidLength = int.MaxValue;
		ConfigRecipe foundRecipe = null;
		foreach (KeyValuePair<string, ConfigRecipe> valuePair in ConfigData.Inst.Recipes) {
			ConfigRecipe recipe = valuePair.Value;
			int delta = recipe.HasOutput(itemID);
			if (delta > 0 && delta < lastValidLength) {
				lastValidLength = delta;
				foundRecipe = recipe;
			}
		}
		return foundRecipe;
	}
	/// <summary>
	/// Parses pairs such as "a=2, b=3"; a null output string, an entry without '=' or a non-numeric
	/// amount throws.
	/// </summary>
	public ConfigRecipeItem[] GetOutputs() {
		string[] recipes = m_output.Split(new[]{ ',' });
		ConfigRecipeItem[] values = new ConfigRecipeItem[recipes.Length];
		for (int i = 0, imax = recipes.Length; i < imax; ++i) {
			string recipe = recipes[i];
			int index = recipe.IndexOf("=");
			ConfigRecipeItem configRecipeItem = new ConfigRecipeItem(recipe.Substring(0, index).Trim(), int.Parse(recipe.Substring(index + 1, recipe.Length - index - 1).Trim()));
			values[i] = configRecipeItem;
		}
		return values;
	}
	/// <summary>
	/// Same format as the outputs, but a null or empty input string yields null.
	/// </summary>
	public ConfigRecipeItem[] GetInput() {
		if (string.IsNullOrEmpty(m_input)) {
			return null;
		}
		string[] inputs = m_input.Split(new[]{ ',' });
		ConfigRecipeItem[] values = new ConfigRecipeItem[inputs.Length];
		for (int i = 0, imax = inputs.Length; i < imax; ++i) {
			string input = inputs[i];
			string itemID = input.Substring(0, input.IndexOf("=")).Trim();
			int amount = int.Parse(input.Substring(input.IndexOf("=")+1));
			values[i] = new ConfigRecipeItem(itemID, amount);
		}
		return values;
	}
	public ConfigRecipeItem[] GetPrereqs() {
		if (string.IsNullOrEmpty(m_prereq)) {
			return null;
		}
		string[] prereqs = m_prereq.Split(new[]{ ',' });
		ConfigRecipeItem[] values = new ConfigRecipeItem[prereqs.Length];
		for (int i = 0, imax = prereqs.Length; i < imax; ++i) {
			string prereq = prereqs[i];
			string itemID = prereq.Substring(0, prereq.IndexOf("=")).Trim();
			int amount = int.Parse(prereq.Substring(prereq.IndexOf("=")+1));
			values[i] = new ConfigRecipeItem(itemID, amount);
		}
		return values;
	}
	/// <summary>
	/// Inputs and prerequisites must each be held in at least the listed amount; nothing is
	/// deducted here, and an empty list sets no requirement.
	/// </summary>
	public bool CanCraft() {
		if (!string.IsNullOrEmpty(m_input)) {
			ConfigRecipeItem[] inputs = GetInput();
			if (inputs == null) {
				return false;
			}
			foreach (ConfigRecipeItem input in inputs) {
				if (StateInventory.Inst.GetAmount(input.m_resourceID) < input.m_amount) {
					return false;
				}
			}
		}
		if (!string.IsNullOrEmpty(m_prereq)) {
			ConfigRecipeItem[] prereqs = GetPrereqs();
			if (prereqs == null) {
				return false;
			}
			foreach (ConfigRecipeItem prereq in prereqs) {
				if (StateInventory.Inst.GetAmount(prereq.m_resourceID) < prereq.m_amount) {
					return false;
				}
			}
		}
		return true;
	}
	/// <summary>
	/// Sums the premium shortfall of inputs only; prerequisites are not counted.
	/// </summary>
	public int GetRequiredPremium() {
		int result = 0;
		if (!string.IsNullOrEmpty(m_input)) {
			ConfigRecipeItem[] inputs = GetInput();
			if (inputs == null) {
				return 0;
			}
			foreach (ConfigRecipeItem input in inputs) {
				result += input.GetRequiredPremium();
			}
		}
		return result;
	}
}
