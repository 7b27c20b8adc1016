/*
 * Store product whose output is a comma-separated "id=amount" list. GetOutputs parses it in the
 * same format as recipe outputs, and GetPremium reads the premium amount from the parsed list.
 */
using System;
using UnityEngine;

[Serializable]
public class ConfigStoreProduct : ConfigIfc {
	#region members
	string						m_ID;
	string						m_output;
	string						m_icon;
	string						m_text;
	string						m_description;
	#endregion
	#region properties
	public string ID {
		get { return m_ID; }
	}
	public string Output {
		get { return m_output; }
	}
	public string Icon {
		get { return m_icon; }
	}
	public string Text {
		get { return m_text; }
	}
	public string Description {
		get { return m_description; }
	}
	#endregion
	/// <summary>
	/// A null output string, an entry without '=' or a non-numeric amount throws.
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
	/// Returns the amount of the first output matching UIPaths.ItemPremium, or 0 when the product
	/// grants none.
	/// </summary>
	public int GetPremium() {
		ConfigRecipeItem[] items = GetOutputs();
		foreach (ConfigRecipeItem item in items) {
			if (item.m_resourceID == UIPaths.ItemPremium) {
				return item.m_amount;
			}
		}
		return 0;
	}
}
