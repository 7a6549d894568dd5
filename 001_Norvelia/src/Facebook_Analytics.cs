/*
 * Forwards purchases and one event to the Facebook SDK. InitalizePlugin only marks the plugin as
 * initialized and does no SDK setup. TrackEvent logs "Tutorial Complete" only for the Adjust
 * tutorial-complete token and ignores every other id.
 */
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Purchasing;

public class Facebook_Analytics : IAnalyticsToken {
    public string Name => "FacebookA";

    public InitalizeState InitalizeState { get; private set; }

    public void InitalizePlugin() {
        InitalizeState = InitalizeState.Initalized;
    }

    public void ValidateReceipt(string productId, decimal price, string isoCurrencyCode, string receipt, string signature) {
        
    }

    public void TrackPurchase(Product purchasedProduct, string productName, string productType, string purchaseContext) {
        // Price and currency come from the store metadata. The product name and type go in as
        // content parameters.
        FB.LogPurchase((float)purchasedProduct.metadata.localizedPrice ,purchasedProduct.metadata.isoCurrencyCode,new System.Collections.Generic.Dictionary<string, object>() { {"fb_content_id",productName },{"fb_content_type",productType } });
    }

    public void TrackEvent(string id) {
        if(id == AdjustAnalytics.TutCompleteHash) {
            FB.LogAppEvent("Tutorial Complete");
        }
    }
}
