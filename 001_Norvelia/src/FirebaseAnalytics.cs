/*
 * Sends events to Firebase Analytics and keeps the latest Firebase Cloud Messaging token.
 * InitalizePlugin subscribes the messaging handlers and starts an asynchronous dependency check.
 * Dictionary events that arrive before the check finishes wait in cachedLogs; they are replayed if
 * the check succeeds and dropped if it fails. It then sends a launch or install event, which is
 * queued unless the check has already finished. Purchases and the four-argument TrackEvent are
 * ignored until initialization succeeds.
 */
using Firebase;
using Firebase.Messaging;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using FirebaseA = Firebase.Analytics.FirebaseAnalytics;

public class FirebaseAnalytics : IAnalyticsEvent  {

    /// <summary>
    /// Static, so the queue is shared by every instance.
    /// </summary>
    static List<Pair<string,Dictionary<string,string>>> cachedLogs = new List<Pair<string, Dictionary<string, string>>>();

    public bool loggedID {
        get => PlayerPrefs.GetInt("PM_IID_L" , 0) == 1;
        set => PlayerPrefs.SetInt("PM_IID_L",value ? 1 : 0);
    }

    /// <summary>
    /// The most recent registration token, stored in PlayerPrefs, or "" if none has arrived.
    /// </summary>
    public string FCMID {
        get => PlayerPrefs.GetString("FCM_ID","");
        set => PlayerPrefs.SetString("FCM_ID", value);
    }

    public string Name => "Firebase";

    public InitalizeState InitalizeState { get; private set; }

    public void InitalizePlugin() {
        InitalizeState = InitalizeState.Started;

        FirebaseMessaging.TokenReceived += OnTokenRecieved;
        FirebaseMessaging.MessageReceived += OnMessageReceived;


        DC.Log("Firebase being init",DC.Person.All);
        // The state is set to Initalized before the replay, so replayed events are logged at once
        // instead of being queued again. The queue is then cleared on both outcomes.
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith( ( task )=>{
            if (task.Result == DependencyStatus.Available) {
                InitalizeState = InitalizeState.Initalized;
                for(int i=0;i<cachedLogs.Count;i++) {
                    TrackEvent(cachedLogs[i].one, cachedLogs[i].two);
                }
            }
            else {
                InitalizeState = InitalizeState.Failed;
                DC.Error($"Failed to resolve Firebase dependencies: {task.Result}",DC.Person.All);
            }
            cachedLogs.Clear();
            DC.Log("Firebase has init",DC.Person.All);

        } );

        DC.Log("App Opens: " + SaveData.Statistics.AppOpens);        

        // More than one app open counts as a launch; otherwise the install event is sent.
        if (SaveData.Statistics.AppOpens > 1) //main thread, save is already loaded
            TrackEvent("app_launch", new Dictionary<string,string>( ) { { "app_version", Application.version }, { "platform", "android" } });
        else
            TrackEvent("app_install", new Dictionary<string, string>() { { "platform", "android" } });
    }

    private void OnTokenRecieved(object sender, TokenReceivedEventArgs args) {
        FCMID = args.Token;
        DC.Log("FCM: Recieved Registration Token: " + args.Token,DC.Person.All);
    }
    private void OnMessageReceived(object sender, MessageReceivedEventArgs args) {
        DC.Log("FCM: Recieved Message from: "+args.Message.From,DC.Person.All);
    }

    public void ValidateReceipt(string productId, decimal price, string isoCurrencyCode, string receipt, string signature) {
        
    }

    public void TrackPurchase(Product purchasedProduct, string productName, string productType, string purchaseContext) {
        // Purchases made before initialization are dropped, not queued.
        if (InitalizeState != InitalizeState.Initalized)
            return;
        TrackEvent("iap_purchase", new Dictionary<string, string>()
        {
            {"platform","android" },
            {"iap_bundle_iap",purchasedProduct.definition.storeSpecificId },
            {"currency",purchasedProduct.metadata.isoCurrencyCode },
            {"amount", purchasedProduct.metadata.localizedPrice.ToString() }
        });        
    }

    public void TrackEvent(string instanceID, string SubEvent, string Label, int Agg2) {
        // Returns silently unless initialized. instanceID is not sent.
        if (InitalizeState != InitalizeState.Initalized)
            return;
        DC.Log("Sending Event to Firebase: "+ SubEvent + ": " + Label+"->" + Agg2, DC.Person.All);

        FirebaseA.LogEvent(SubEvent, Label, Agg2);

        DC.Log("Event sent to Firebase?", DC.Person.All);

    }

    /// <summary>
    /// Drops the event after a failed start, queues it while the start is pending, and otherwise
    /// turns each string pair into a Firebase parameter.
    /// </summary>
    public void TrackEvent(string eventName, Dictionary<string,string> parameters) {
        if (InitalizeState == InitalizeState.Failed)
            return;
        if(InitalizeState != InitalizeState.Initalized) {
            cachedLogs.Add(new Pair<string, Dictionary<string, string>>(eventName,parameters));
            return;
        }
        List<Firebase.Analytics.Parameter> param = new List<Firebase.Analytics.Parameter>();

        foreach(string key in parameters.Keys) {
            param.Add(new Firebase.Analytics.Parameter(key,parameters[key]));
        }

        Firebase.Analytics.FirebaseAnalytics.LogEvent(eventName, param.ToArray());
    }

    /// <summary>
    /// Null or empty values are left out, so two empty inputs give an empty dictionary.
    /// </summary>
    public static Dictionary<string,string> ToAdsParams(string type, string placement) {
        Dictionary<string, string> returned = new Dictionary<string, string>();


        if (string.IsNullOrEmpty(type) == false)
            returned.Add("ad_type", type);
        if (string.IsNullOrEmpty(placement) == false)
            returned.Add("ad_placement", placement);

        return returned;
    }
}
