/*
 * Sends a store purchase to the server for verification as a blocking command. DoIt logs the
 * request once it is enqueued. OnResponse logs through LogVerifyIAP when "code" is "ok" and
 * through LogFakeIAP otherwise. In both cases it asks StoreHub to consume the product and
 * refreshes the inventory UI.
 */
using UnityEngine;

using Boomlagoon.JSON;

public class GameVerifyIAP : GameCommand
{
    private string m_receiptOrSignature;
    private string m_productId;
    private string m_transactionOrOrderId;

    private string m_currency;
    /// <summary>
    /// Comes from the parsed sku price, and is 0 when StoreHub found no matching sku or could not
    /// parse the price.
    /// </summary>
    private double m_currencyAmount;

    private GameVerifyIAP(string receipt, string productId, string transactionId, string currency, double currencyAmount)
    {
        m_receiptOrSignature = receipt;
        m_productId = productId;
        m_transactionOrOrderId = transactionId;
        m_currency = currency;
        m_currencyAmount = currencyAmount;
}

    public override bool IsBlocking
    {
        get { return true; }
    }

    public static bool DoIt(string receiptOrSignature, string productId, string transactionOrOrderId, string currency, double currencyAmount)
    {
        GameVerifyIAP command = new GameVerifyIAP(receiptOrSignature, productId, transactionOrOrderId, currency, currencyAmount);

        if (!GameCommandQueue.Instance.Enqueue(command))
        {
            return false;
        }

        AnalyticsHub.LogRequestIAP(productId);

        return true;
    }

    public override bool OnRequest(int seqId)
    {
        m_seq = seqId;
        // The amount is appended as a bare JSON number, while every other value is written as a
        // quoted string.
        m_cmdString = "\"cmd\": \"verifyIapAndroid\", \"receipt\" : \"" + m_receiptOrSignature + "\", \"productId\": \"" + m_productId + "\", " +
            "\"transactionId\": \"" + m_transactionOrOrderId + "\", " +
            "\"transactionCurrency\": \"" + m_currency + "\", " +
            "\"transactionAmount\": " + m_currencyAmount;
        return true;
    }

    public override bool OnResponse(JSONObject jobj)
    {
        // A reply without a "code" key takes the else branch.
        if (jobj.ContainsKey("code") && jobj.GetString("code") == "ok")
        {
            AnalyticsHub.LogVerifyIAP(m_currency, m_currencyAmount, "premium", m_productId, "premium", m_receiptOrSignature);
        }
        else
        {
            AnalyticsHub.LogFakeIAP(m_currency, m_currencyAmount, "premium", m_productId, "premium", m_receiptOrSignature);
        }

        // consume the purchase again..
        // the reason this is here is if the purchase was only half consumed before, mobile device may allow to purchase more
        // than they should even though
        SingletonMonoPersistent<StoreHub>.Instance.ConsumePurchase(m_productId);

        UIMapEvents.NotifyUpdateInventory();

        return true;
    }
}
