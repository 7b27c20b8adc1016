/*
 * Fills the premium shop scroll list with one UIPremiumShopPanel per store SKU, passing each its
 * product id and price. Nothing is added while the store is busy or cannot take payments.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPremiumShopScrollContent : UIScrollContent
{
	#region MonoBehaviour
	protected override void Awake()
	{
		base.Awake();
	}
	#endregion
	
	protected override void RebuildPanels()
	{
		if (StateManager.Instance.Settings.StoreBusy || !SingletonMonoPersistent<StoreHub>.Instance.CanMakePayments)
		{
			return;
		}

		foreach (var sku in SingletonMonoPersistent<StoreHub>.Instance.ListSkus)
		{
			GameObject go = Acquire();
			DebugUtils.Assert(go.GetComponent<UIPremiumShopPanel>() != null, "no UIPremiumShopPanel");
			go.GetComponent<UIPremiumShopPanel>().Init(sku.productId, sku.price);
		}
		
		var scrollRect = GetComponentInParent<ScrollRect>();
		// Resets the horizontal scroll to 0, its leftmost position.
		scrollRect.horizontalNormalizedPosition = 0;
	}
}
