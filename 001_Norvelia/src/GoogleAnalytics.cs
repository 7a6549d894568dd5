/*
 * Wraps a GoogleAnalyticsV4 component as an analytics plugin. InitalizePlugin instantiates the
 * "GAv4" prefab from Resources and keeps its component, and the tracking methods forward purchases
 * and events to it. InitalizePlugin must run first, because the tracking methods use the stored
 * component without checking it.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

public class GoogleAnalytics : IAnalytics, IPluginInitalize
{
    private GoogleAnalyticsV4 googleAnalytics;

    public GoogleAnalytics()
    {
    }

    public string Name
    {
        get
        {
            return "Google Analytics";
        }
    }

    public InitalizeState InitalizeState { get; private set; }

    public void InitalizePlugin()
    {
        GameObject obj = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("GAv4"));
        this.googleAnalytics = obj.GetComponent<GoogleAnalyticsV4>();
        this.InitalizeState = InitalizeState.Initalized;
    }

    public void ValidateReceipt(string productId, decimal price, string isoCurrencyCode, string receipt, string signature)
    {
    }

    public void TrackPurchase(Product purchasedProduct, string productName, string productType, string purchaseContext)
    {
        // The decimal localized price becomes a double, and tax and shipping are both sent as 0.0.
        this.googleAnalytics.LogTransaction(purchasedProduct.transactionID, purchaseContext, Convert.ToDouble(purchasedProduct.metadata.localizedPrice), 0.0, 0.0, purchasedProduct.metadata.isoCurrencyCode);
        // Each purchase is logged as one item with quantity 1, using the product definition id as
        // its SKU.
        this.googleAnalytics.LogItem(purchasedProduct.transactionID, productName, purchasedProduct.definition.id, productType, Convert.ToDouble(purchasedProduct.metadata.localizedPrice), 1L, purchasedProduct.metadata.isoCurrencyCode);
    }

    public void TrackEvent(string Event, string SubEvent, string Label, int Agg1)
    {
        // The int count is widened to long for LogEvent, so any int value fits.
        this.googleAnalytics.LogEvent(Event, SubEvent, Label, Convert.ToInt64(Agg1));
    }
}
