/*
 * Wraps Google Play in-app billing through the Prime31 GoogleIAB plugin and sends purchases to the
 * server through GameVerifyIAP. Handlers are attached in OnEnable and detached in OnDisable. Init
 * starts billing. Once billing is supported, the persisted StoreBusy flag is cleared and inventory
 * is queried for every configured product. The inventory reply sends owned purchases for
 * verification and keeps the skus sorted by price. PurchaseProduct sets StoreBusy, and the
 * purchase success and failure handlers clear it again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using Prime31;

public class StoreHub: SingletonMonoPersistent<StoreHub>
{
    public readonly string GooglePublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
    /// <summary>
    /// True once billing is reported as supported; set back to false when billing is unsupported or
    /// the inventory query fails.
    /// </summary>
    private bool m_canMakePayments;
    /// <summary>
    /// Holds the skus from the last successful inventory query, sorted by ascending
    /// priceAmountMicros; purchaseSucceededEvent reads prices from here.
    /// </summary>
    private List<GoogleSkuInfo> m_listSkus = new List<GoogleSkuInfo>();

    public bool CanMakePayments
    {
        get { return m_canMakePayments; }
    }

    public List<GoogleSkuInfo> ListSkus
    {
        get { return m_listSkus; }
    }

    public void Init()
    {
        // Results arrive later through the GoogleIABManager events that OnEnable subscribes to.
        GoogleIAB.init(GooglePublicKey);
    }

    protected void OnEnable()
    {
        GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
        GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
        GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
    }

    protected override void OnDisable()
    {
        GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
        GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
        GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;

        base.OnDisable();   
    }

    public void PurchaseProduct(string productId)
    {
        // StoreBusy is saved before the purchase starts, so it persists until
        // purchaseSucceededEvent or purchaseFailedEvent clears it.
        StateManager.Instance.Settings.StoreBusy = true;
        StateManager.Instance.SaveSettings();

        GoogleIAB.purchaseProduct(productId);

        UIMapEvents.NotifyUpdateInventory();
    }
    
    public void ConsumePurchase(string productId)
    {
        GoogleIAB.consumeProduct(productId);
    }

    #region Billing events
    // ------------------------------------------------------------------------
    private void billingSupportedEvent()
    {
        m_canMakePayments = true;

        StateManager.Instance.Settings.StoreBusy = false;
        StateManager.Instance.SaveSettings();

        // Product ids are copied into an array sized to the product table, in the table's
        // enumeration order.
        string[] productIds = new string[ConfigData.Inst.StoreProducts.Count];
        int i = 0;
        foreach (var kvp in ConfigData.Inst.StoreProducts)
        {
            productIds[i] = kvp.Value.ID;
            i++;
        }

        GoogleIAB.queryInventory(productIds);
    }

    private void billingNotSupportedEvent(string error)
    {
        m_canMakePayments = false;
    }

    private void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        // we have purchases and skus
        // purchase only contains productId so we need to get its price etc from sku
        foreach (var purchase in purchases)
        {
            string currency = string.Empty;
            double currencyAmount = 0;

            // Already-owned purchases are sent for verification again; one with no matching sku
            // goes out with an empty currency and an amount of 0.
            GoogleSkuInfo sku = skus.Find((s) =>
                {
                    return s.productId == purchase.productId;
                });

            if (sku != null)
            {
                currency = sku.priceCurrencyCode;
                // When the price string does not parse, TryParse sets currencyAmount to 0.
                double.TryParse(sku.price, out currencyAmount);
            }

            GameVerifyIAP.DoIt(purchase.signature, purchase.productId, purchase.orderId, currency, currencyAmount);
        }

        m_listSkus = skus;
        // The plugin's list is kept and sorted in place. List.Sort is not stable, so skus with
        // equal prices have no fixed order.
        m_listSkus.Sort((infoA, infoB) =>
        {
            if(infoA.priceAmountMicros < infoB.priceAmountMicros)
            {
                return -1;
            }
            if (infoA.priceAmountMicros > infoB.priceAmountMicros)
            {
                return 1;
            }

            return 0;
        });
    }

    private void queryInventoryFailedEvent(string error)
    {
        m_canMakePayments = false;
    }

    private void purchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
    {
    }
    
    private void purchaseSucceededEvent(GooglePurchase purchase)
    {
        string currency = string.Empty;
        double currencyAmount = 0;

        // Prices come from the cached list, so a purchase made before any successful inventory
        // query is verified with an empty currency and an amount of 0.
        GoogleSkuInfo sku = m_listSkus.Find((s) =>
        {
            return s.productId == purchase.productId;
        });

        if(sku != null)
        {
            currency = sku.priceCurrencyCode;
            double.TryParse(sku.price, out currencyAmount);
        }

        GameVerifyIAP.DoIt(purchase.signature, purchase.productId, purchase.orderId, currency, currencyAmount);

        StateManager.Instance.Settings.StoreBusy = false;
        StateManager.Instance.SaveSettings();

        UIMapEvents.NotifyUpdateInventory();
    }
    
    private void purchaseFailedEvent(string error, int response)
    {
        StateManager.Instance.Settings.StoreBusy = false;
        StateManager.Instance.SaveSettings();

        UIMapEvents.NotifyUpdateInventory();
    }
    
    private void consumePurchaseSucceededEvent(GooglePurchase purchase)
    {
    }
    
    private void consumePurchaseFailedEvent(string error)
    {
    }
    #endregion
}
