/*
 * Fills the garage's horizontal scroll list with one pooled UIGarageVehiclePanel per level-one
 * vehicle that passes the current filter and garage mode. Candidates are ordered by the minimum
 * level of their item before filtering. RebuildPanels creates the panels and registers them with
 * the tutorial system, and CheckPanelVisibility then runs after every rebuild and every frame to
 * update which panels are on screen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIVehicleScrollContent : UIScrollContent
{
	#region Member variables
	private List<UIGarageVehiclePanel>	m_panels     = null;
	/// <summary>
	/// The same panels as m_panels, typed for the visibility helper; it stays null until the first
	/// rebuild, so the visibility check does nothing before then.
	/// </summary>
	private List<ScrollRectPanel>       m_panelsSC   = null;
	#endregion

	#region MonoBehaviour
	protected override void Awake()
	{
		base.Awake();
	}

	protected void Start()
	{
	}
	
	protected override void RebuildPanels ()
	{
		UnityEngine.UI.ScrollRect scrollRect = GetComponentInParent<UnityEngine.UI.ScrollRect>();
		// The scroll view is hidden while panels are created and shown again once the list is
		// complete.
		scrollRect.gameObject.SetActive(false);

		// Only IDs ending in ".1" are kept, giving one entry per vehicle; invalid sizes and HQs
		// are excluded.
		List<ConfigVehicle> vehicles = ConfigData.Inst.Vehicles.FindAll((cv) => { return cv.Size != UnitSize.Invalid && cv.ID.EndsWith(".1") && !cv.IsHQ(); });

		m_panels = new List<UIGarageVehiclePanel>();

		// Vehicles with equal minimum levels keep no set order, because List.Sort is not stable.
		vehicles.Sort((cva, cvb) =>
		{
			ConfigItem itema = ConfigData.Inst.GetItem(cva.ID);
			ConfigItem itemb = ConfigData.Inst.GetItem(cvb.ID);
			if (itema.MinimumLevel < itemb.MinimumLevel)
			{
				return -1;
			}
			else if (itema.MinimumLevel == itemb.MinimumLevel)
			{
				return 0;
			}
			else
			{
				return 1;
			}
		});
		
		for (int i = 0; i < vehicles.Count; ++i)
		{
			ConfigVehicle vehicle = vehicles[i];

			string baseID = ConfigItem.ParseBaseID(vehicle.ID);
			if (string.IsNullOrEmpty(baseID))
			{
				continue;
			}
			StateVehicle stateVehicle = StateGarage.Inst.FindByBaseID(baseID);
			// The Active tab shows only classed vehicles the player has in the garage; any other
			// tab shows the vehicles of the selected class.
			if (UIGarageFilter.CurrentFilter == GarageFilter.Active)
			{
				if (vehicle.Class == VehicleClass.None)
				{
					continue;
				}
				if (stateVehicle == null)
				{
					continue;
				}
			}
			else
			{
				if (UIGarageFilter.CurrentClass != vehicle.Class)
				{
					continue;
				}
			}

			if (SingletonMonoUI<UIGarageLayout>.Instance.Mode == UIGarageLayout.GarageMode.Buy ||
				SingletonMonoUI<UIGarageLayout>.Instance.Mode == UIGarageLayout.GarageMode.SelectTurret)
			{
				string prefabVariant, prefabName, prefabSuffix, prefabPath;
				ConfigItem.ItemState ItemState = ConfigItem.GetItemState(baseID, out prefabPath, out prefabName,
				                                                           out prefabVariant, out prefabSuffix);

				// Buy mode keeps classed, non-HQ vehicles whose state includes Have and excludes
				// CanCollect.
				if ((SingletonMonoUI<UIGarageLayout>.Instance.Mode == UIGarageLayout.GarageMode.Buy) &&
					(((ItemState & ConfigItem.ItemState.Have) == 0) ||
					 (vehicle.Class == VehicleClass.None) ||
	                 (vehicle.Class == VehicleClass.Hq) ||
					 ((ItemState & ConfigItem.ItemState.CanCollect) != 0)))
				{
					continue;
				}

				// SelectTurret mode keeps the same item states but only class-less entries.
				if ((SingletonMonoUI<UIGarageLayout>.Instance.Mode == UIGarageLayout.GarageMode.SelectTurret) &&
					(((ItemState & ConfigItem.ItemState.Have) == 0) ||
					 (vehicle.Class != VehicleClass.None) ||
					 ((ItemState & ConfigItem.ItemState.CanCollect) != 0)))
				{
					continue;
				}
			}
			
			GameObject obj = Acquire();
			if (obj != null)
			{
				UIGarageVehiclePanel panel = obj.GetComponent<UIGarageVehiclePanel>();
				DebugUtils.DevAssert(panel != null, "no UIGarageVehiclePanel");
				if (panel != null)
				{
					panel.Init(baseID);
					m_panels.Add(panel);
				}
			}
		}

		m_panelsSC = m_panels.ConvertAll(x => x as ScrollRectPanel);
		scrollRect.gameObject.SetActive(true);
		// A normalized position of 1 scrolls the view to its right end after the rebuild.
		scrollRect.horizontalNormalizedPosition = 1.0f;

		for(int i = 0; i < m_panels.Count; i++)
		{
			// Panels are registered late because they exist only after the rebuild.
			SingletonMono<TutorialManager>.Instance.LateRegisterUIIDs(m_panels[i].gameObject);
		}

		CheckPanelVisibility();
	}
	#endregion
	private void Update()
	{
		base.Update();
		CheckPanelVisibility();
	}

	private void CheckPanelVisibility()
	{
		if (m_panelsSC != null)
		{
			var parentRectTransf = transform.parent.GetComponentInParent<RectTransform>();
			var scrollRect       = GetComponentInParent<UnityEngine.UI.ScrollRect>();
			var layoutGroup      = GetComponent<UnityEngine.UI.HorizontalLayoutGroup>();
			UIUtils.CheckScrollRectPanelVisibility(m_panelsSC, parentRectTransf, scrollRect, layoutGroup);
		}
	}
}
