/*
 * Each frame sets two header elements by the current layout name: the fuel bar is shown only on
 * the "map" layout, and the XP panel is hidden on garage and workshop screens.
 */
using UnityEngine;

public class UIHeaderResourcesHelper : MonoBehaviour
{
	[SerializeField]
	GameObject m_xpLevelsPanel;

	[SerializeField]
	GameObject m_fuelBar;

	void Awake()
	{
		DebugUtils.Assert(m_xpLevelsPanel != null, "m_xpLevelsPanel");
		DebugUtils.Assert(m_fuelBar != null, "m_fuelBar");
	}

	void Update()
	{
		// Prefix matching also catches layouts whose names extend "workshop" or "garage".
		bool layoutIsGarageOrWorkshop = (UIShowHide.CurrentLayout.StartsWith("workshop") || UIShowHide.CurrentLayout.StartsWith("garage"));
		bool isPopUpLayout = layoutIsGarageOrWorkshop || UIShowHide.CurrentLayout == "cityPopUp" || UIShowHide.CurrentLayout == "battlePopUp" || UIShowHide.CurrentLayout == "ambushPopUp";

		m_fuelBar.SetActive(UIShowHide.CurrentLayout == "map" && !isPopUpLayout);
		m_xpLevelsPanel.SetActive(!layoutIsGarageOrWorkshop);
	}
}
