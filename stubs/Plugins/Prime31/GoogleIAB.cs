// Stand-in for Prime31's Google in-app billing plug-in (GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo).
// There is no store: billing is supported, the inventory lists the products asked for (no price, no purchases),
// and every purchase ends as failed (cancelled, not paid). Only a test's own call (CompletePurchase) makes one succeed.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public class GooglePurchase
	{
		public string productId, orderId, signature;
	}

	public class GoogleSkuInfo
	{
		public string productId, price = "0", priceCurrencyCode = string.Empty;
		public long priceAmountMicros;
	}

	public static class GoogleIABManager
	{
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent, queryInventoryFailedEvent, consumePurchaseFailedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent, consumePurchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;

		internal static void BillingSupported() { billingSupportedEvent?.Invoke(); }
		internal static void Inventory(List<GoogleSkuInfo> skus) { queryInventorySucceededEvent?.Invoke(new List<GooglePurchase>(), skus); }
		internal static void PurchaseFailed(string error, int response) { purchaseFailedEvent?.Invoke(error, response); }
		internal static void PurchaseSucceeded(GooglePurchase p) { purchaseSucceededEvent?.Invoke(p); }
		internal static void ConsumeFailed(string error) { consumePurchaseFailedEvent?.Invoke(error); }
		internal static void ConsumeSucceeded(GooglePurchase p) { consumePurchaseSucceededEvent?.Invoke(p); }
	}

	public static class GoogleIAB
	{
		public const int ResponseUserCancelled = 1;
		static readonly HashSet<string> s_owned = new HashSet<string>();

		public static void init(string publicKey) { GoogleIABManager.BillingSupported(); }

		public static void queryInventory(string[] skus)
		{
			var list = new List<GoogleSkuInfo>();
			foreach (var s in skus) list.Add(new GoogleSkuInfo { productId = s });
			GoogleIABManager.Inventory(list);
		}

		public static void purchaseProduct(string sku) { GoogleIABManager.PurchaseFailed("User cancelled", ResponseUserCancelled); }

		public static void consumeProduct(string sku)
		{
			if (s_owned.Remove(sku)) GoogleIABManager.ConsumeSucceeded(new GooglePurchase { productId = sku });
			else GoogleIABManager.ConsumeFailed("Item not owned");
		}

		// A test's own call: the store reports a paid purchase of the product.
		public static GooglePurchase CompletePurchase(string sku, string orderId, string signature)
		{
			var p = new GooglePurchase { productId = sku, orderId = orderId, signature = signature };
			s_owned.Add(sku);
			GoogleIABManager.PurchaseSucceeded(p);
			return p;
		}
	}
}
