/*
 * Sends analytics events to the Adjust SDK through the IAnalyticsToken interface. InitalizePlugin
 * starts the SDK, sends an install event once on the first run and then sends a launch event on
 * every call. TrackPurchase sends a revenue event and TrackEvent sends an event with no data, by
 * token. The token strings are static so other analytics classes can compare against them.
 */
using com.adjust.sdk;
using UnityEngine;
using UnityEngine.Purchasing;

public class AdjustAnalytics : IAnalyticsToken {
    public static string AppInstallHash = "ADJUST_APP_INSTALL_EVENT_TOKEN";
    public static string AppLaunchHash = "ADJUST_APP_LAUNCH_EVENT_TOKEN";
    public static string TutCompleteHash = "ADJUST_TUTORIAL_COMPLETE_EVENT_TOKEN";
    public static string IAPPurchase = "ADJUST_IAP_PURCHASE_EVENT_TOKEN";

    public static bool firstRun {
        // Stored as an int in PlayerPrefs because they have no bool type; absent means a first run.
        get => PlayerPrefs.GetInt("AA_FR", 1) == 1;
        set => PlayerPrefs.SetInt("AA_FR", value ? 1 : 0);
    }

    public string Name => "Adjust";

    public InitalizeState InitalizeState { get; private set; }

    public void InitalizePlugin() {
        DC.Log("Initing Adjust", DC.Person.All);

        {
            AdjustConfig adjustConfig = new AdjustConfig("YOUR_ADJUST_APP_TOKEN", AdjustEnvironment.Production);
            Adjust.start(adjustConfig);
        }

        // firstRun reads as true until the flag has been cleared, so the install event goes out
        // once. SaveData.Save is called straight after the flag is cleared.
        if (firstRun) {
            TrackEvent(AppInstallHash);
            firstRun = false;
            SaveData.Save();
        }
        DC.Log("Adjust Inited", DC.Person.All);

        // The launch event is sent after the install check, so a first run sends both events.
        TrackEvent(AppLaunchHash);
    }

    public void ValidateReceipt(string productId, decimal price, string isoCurrencyCode, string receipt, string signature) {
        
    }

    public void TrackPurchase(Product purchasedProduct, string productName, string productType, string purchaseContext) {
        DC.Log($"Sending IAP log to Adjust-> price : {purchasedProduct.metadata.localizedPrice}; currency code: {purchasedProduct.metadata.isoCurrencyCode}", DC.Person.All);

        {
            AdjustEvent adjEv = new AdjustEvent(AdjustAnalytics.IAPPurchase);

            // The store transaction ID and the price are attached to the event.
            adjEv.setTransactionId(purchasedProduct.transactionID);
            // The decimal store price is cast to double for setRevenue.
            adjEv.setRevenue((double)purchasedProduct.metadata.localizedPrice, purchasedProduct.metadata.isoCurrencyCode);

            Adjust.trackEvent(adjEv);
        }
        DC.Log("IAP log sent to Adjust?", DC.Person.All);

    }

    public void TrackEvent(string id) {
        DC.Log("Sending Adjust log: "+id, DC.Person.All);

        {
            var adjustEvent = new AdjustEvent(id);
            Adjust.trackEvent(adjustEvent);
        }

        DC.Log("Log sent?", DC.Person.All);

    }
}
