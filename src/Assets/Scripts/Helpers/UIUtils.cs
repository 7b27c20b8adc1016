/*
 * Both static helpers walk the panels left to right from the layout's left padding, adding each
 * panel's width plus spacing. One flags the panels that overlap the viewport, and the other
 * scrolls so that a chosen panel is centred.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIUtils : MonoBehaviour 
{
	public static void CheckScrollRectPanelVisibility(List<ScrollRectPanel> panels, RectTransform srRT, ScrollRect sr, HorizontalLayoutGroup hlg)
	{
		if (panels != null && panels.Count > 0 && srRT != null && sr != null && hlg != null)
		{
			float scrollRange = sr.content.GetWidth() - srRT.rect.width;
			// A normalized position of 0 shows the content's left edge and 1 shows its right edge,
			// so this is the viewport's left edge in content space.
			float scrollPosition = scrollRange * sr.horizontalNormalizedPosition;
			float viewableRectMaxX = scrollPosition + srRT.rect.width;

			float x = hlg.padding.left;
			
			for (int i = 0; i < panels.Count; i++)
			{
				float xMax = x + panels[i].gameObject.GetComponent<RectTransform>().GetWidth();
				
				// A panel counts as visible when any part of it overlaps the viewport.
				if ((x < viewableRectMaxX) && 
					(xMax > scrollPosition))
				{
					panels[i].Visible = true;
				}
				else
				{
					panels[i].Visible = false;
				}
				
				x += panels[i].gameObject.GetComponent<RectTransform>().GetWidth() + hlg.spacing;
			}
		}
	}
	
	public static void CenterOnPanel(int panelIdx, List<ScrollRectPanel> panels, RectTransform srRT, ScrollRect sr, HorizontalLayoutGroup hlg)
	{
		if (panels != null && panels.Count > 0 && srRT != null && sr != null && hlg != null)
		{
			float scrollRange = sr.content.GetWidth() - srRT.rect.width;
			float x = hlg.padding.left;
			// The range is rebuilt as padding on both sides plus every width and spacing, minus
			// the viewport. For example, padding 10, three 100-wide panels, spacing 10 and
			// viewport 150 give 200.
			scrollRange = hlg.padding.left * 2;
			
			for (int i = 0; i < panels.Count; i++)
			{
				scrollRange += panels[i].gameObject.GetComponent<RectTransform>().GetWidth() + hlg.spacing;
			}
			scrollRange -= srRT.rect.width;
			
			for (int i = 0; i < panels.Count && i <= panelIdx; i++) 
			{
				if (i == panelIdx)
				{
					float panelCenter = x + panels[i].gameObject.GetComponent<RectTransform>().GetWidth() / 2;
					if (sr != null)
					{
						// In that example, panel 1 starts at 120 with its centre at 170, giving
						// (170-75)/200 = 0.475. Clamping holds panels near the edges within 0 to
						// 1.
						sr.horizontalNormalizedPosition = Mathf.Clamp01(
							(panelCenter - srRT.rect.width / 2) / scrollRange);
					}
					break;
				}
				
				x += panels[i].gameObject.GetComponent<RectTransform>().GetWidth() + hlg.spacing;
			}
		}
	}
}
