/*
 * Adapts the Tapdaq ad SDK and the Tapjoy offerwall to the game's ad service interface.
 * InitalizePlugin registers callbacks and connects Tapjoy, and Tapdaq then starts with the stored
 * GDPR flags whether that connection succeeds or fails. Once Tapdaq's config loads, it requests
 * the rewarded video, the interstitial unless ads are disabled, and the offerwall. RunAd allows
 * one ad at a time by holding its ServiceAdsArgs in CurrentArgs; callbacks fill in the result, and
 * the close handlers clear and invoke it. Offerwall currency reaches SaveData.Coins by reading the
 * Tapjoy balance and spending all of it.
 */
using System.Collections.Generic;
using TapjoyUnity;
using UnityEngine;
using Tapdaq;

public class TapDaq_Wrapper : IServiceAds, IPluginInitalize, IPluginPause
{
    /// <summary>
    /// Set once offerwall currency has been added to the coins; nothing here clears it.
    /// </summary>
    public static bool earnedCoins;
    TJPlacement placement;
    /// <summary>
    /// Holds the balance from the last Tapjoy balance response until the spend response adds it to
    /// SaveData.Coins and resets it to 0.
    /// </summary>
    int cachedCash = 0;
    public static bool trueInitRun;
    /// <summary>
    /// Args of the ad now showing. A non-null value means an ad is in progress, and RunAd then
    /// refuses a second one.
    /// </summary>
    ServiceAdsArgs CurrentArgs;

    public static bool SubjectToGDPR
    {
        get { return SaveData.GDPRConsentRequired; }
        // Saves the flag and passes it to Tapdaq right away, so the stored value and the SDK
        // agree.
        set
        {
            SaveData.GDPRConsentRequired = value;
            Tapdaq.AdManager.SetUserSubjectToGDPR(value ? TDStatus.TRUE : TDStatus.FALSE);
        }
    }
    public static bool ConsentToGDPR
    {
        get { return SaveData.GDPRConsentGiven; }
        set
        {
            SaveData.GDPRConsentGiven = value;
            Tapdaq.AdManager.SetConsentGiven(value);
        }
    }

    public string Name
    {
        get { return "TapDaq"; }
    }
    public InitalizeState InitalizeState { get; private set; }
    public void InitalizePlugin()
    {
        Debug.Log("Tapdaq being Init");
        InitalizeState = InitalizeState.Started;
        TDCallbacks.RewardVideoValidated += OnVideoComplete;
        TDCallbacks.AdClosed += AdClosed;
        TDCallbacks.AdError += AdError;
        TDCallbacks.AdDidDisplay += (tde) => { LogAdEvent("ad_on_screen", tde, CurrentArgs); };
        TDCallbacks.AdClicked += (tde) => { DC.Log("\n\nAd_Click\n\n"); LogAdEvent("ad_clicked", tde, CurrentArgs); };
        TDCallbacks.CustomEvent += CustomEvent;
        TDCallbacks.TapdaqConfigLoaded += () =>
        {
            DC.Log("Tapdaq config loaded");
            Tapdaq.AdManager.LoadRewardedVideo("rewarded-video");
            if (!SaveData.NoAds) Tapdaq.AdManager.LoadVideo("video-interstitial");
            LoadOfferWall();
        };
        TDCallbacks.TapdaqConfigFailedToLoad += (s) => { DC.Log("Tapdaq config failed to load: " + s.message); };
        TDCallbacks.AdNotAvailable += (s) =>
        {
            DC.Log("Ad not available: " + s.tag + "; Message: " + s.message + "; Error[" + s.error.code + "]: " + s.error.message);
        };
        TDCallbacks.AdAvailable += (s) =>
        {
            DC.Log("Ad available: " + s.tag + "; Message: " + s.message);
        };

        // Tapdaq starts on either outcome, so video ads can still load when Tapjoy cannot connect.
        Tapjoy.OnConnectSuccess += () => { Tapdaq.AdManager.InitWithConsent(SubjectToGDPR ? TDStatus.TRUE : TDStatus.FALSE, ConsentToGDPR ? TDStatus.TRUE : TDStatus.FALSE, TDStatus.UNKNOWN); };
        Tapjoy.OnConnectFailure += () => { DC.Error("failed to connect to tapjoy");Tapdaq.AdManager.InitWithConsent(SubjectToGDPR ? TDStatus.TRUE : TDStatus.FALSE, ConsentToGDPR ? TDStatus.TRUE : TDStatus.FALSE, TDStatus.UNKNOWN); };

        TJPlacement.OnContentShow += (t) => { if (t.GetName() == "offerwall") LogAdEvent("offerwall_open", "", ""); };
        TJPlacement.OnContentDismiss += OfferwallClosed;
        Tapjoy.OnGetCurrencyBalanceResponse += (s, b) =>
        {
            DC.Log("Retrieved Tapjoy balance: " + s + " -> " + b);
            cachedCash = b;
            // Spending the whole balance moves it out of Tapjoy. The cached amount is credited
            // only when the spend is confirmed.
            if (b > 0) Tapjoy.SpendCurrency(b);
        };
        Tapjoy.OnSpendCurrencyResponse += (s, b) =>
        {
            DC.Log("OFFERWALL Converted to game coins, balance left: " + s + ": " + b);
            SaveData.Coins += cachedCash;
            cachedCash = 0;
            earnedCoins = true;
        };
        Tapjoy.OnSpendCurrencyResponseFailure += (s) =>
        {
            DC.Error("OFFERWALL Failed to convert to coins: " + s);
        };

        Tapjoy.SetDebugEnabled(false);
        InitPlugins();
        // Marked initialised once the callbacks are set and the connection is requested; the SDKs
        // finish starting asynchronously.
        InitalizeState = InitalizeState.Initalized;
        DC.Log("Tapdaq init?");
    }

    public static void InitPlugins()
    {
        trueInitRun = true;
        Tapjoy.Connect("YOUR_TAPJOY_SDK_KEY");
    }

    /// <summary>
    /// Only a validated reward marks the rewarded video complete. The caller gets the result when
    /// AdClosed invokes the args.
    /// </summary>
    void OnVideoComplete(TDVideoReward videoReward)
    {
        if (videoReward.RewardValid)
        {
            CurrentArgs.Completed = true;
            if (CharacterUnlockManager.TVsetUnlock.enabled) CharacterUnlockManager.TVsetUnlock.currentValue++;
        }
        else
        {
            CurrentArgs.errorMessage = "Invalid Reward";
        }
    }

    private void AdClosed(TDAdEvent tdAd)
    {
        DC.Log("Ad closed, Message: " + tdAd.message + "; Tag: " + tdAd.tag);
        AudioManager.TempMute = false;
        // Non-rewarded ads count as completed just by closing. CurrentArgs is cleared before
        // Invoke so the callback can start another ad without hitting the duplicate check in
        // RunAd.
        if (tdAd.IsRewardedVideoEvent() == false) CurrentArgs.Completed = true; 
        var args = CurrentArgs;
        CurrentArgs = null;
        args.Invoke();
    }
     
    void CustomEvent(Dictionary<string, object> eventData)
    {
        DC.Log("\n\nCUSTOM_EVENT:");
        foreach(string K in eventData.Keys)
        {
            DC.Log(K + ": " + ((eventData[K]) == null ? "NULL" : eventData[K].ToString()));
        }
        DC.Log("\n\n");
    }
    void AdError(TDAdEvent tdAd)
    {
        AudioManager.TempMute = false;
        DC.Error(tdAd.error.message);
        // Only records the error; the args are invoked later by AdClosed or OfferwallClosed.
        CurrentArgs.errorMessage = tdAd.error.message;
    }

    /// <summary>
    /// Maps the service ad type to an analytics label. Types without a case here send no event.
    /// </summary>
    public static void LogAdEvent(string eventType, ServiceAdsArgs args)
    {
        string AdType = "";
        switch (args.adType)
        {
            case ServiceAdsArgs.AdType.InterstialStatic:
            case ServiceAdsArgs.AdType.InterstialVideo:
                AdType = "Interstitial";
                break;
            case ServiceAdsArgs.AdType.Rewarded:
                AdType = "Rewarded Video";
                break;
            case ServiceAdsArgs.AdType.Offerwall:
                AdType = "Offerwall";
                break;
        }
        if (string.IsNullOrEmpty(AdType)) return;
        LogAdEvent(eventType, AdType, args.placement);
    }
    /// <summary>
    /// Does the same mapping from Tapdaq's ad type strings; both "VIDEO" and "INTERSTITIAL" are
    /// reported as Interstitial.
    /// </summary>
    public static void LogAdEvent(string eventType, TDAdEvent adEvent, ServiceAdsArgs args)
    {
        string AdType = "";
        switch (adEvent.adType)
        {
            case "VIDEO":
            case "INTERSTITIAL":
                AdType = "Interstitial";
                break;
            case "REWARD_AD":
                AdType = "Rewarded Video";
                break;
            case "OFFERWALL":
                AdType = "Offerwall";
                break;
        }
        if (string.IsNullOrEmpty(AdType)) return;
        LogAdEvent(eventType, AdType, args.placement);
    }

    public static void LogAdEvent(string eventType, string adType, string placementID)
    {
        DC.Log("Logging AD_EVENT -> " + eventType + ": " + adType + ", " + placementID);
        PM.BroadcastAnalytics(eventType, FirebaseAnalytics.ToAdsParams(adType, placementID));
    }

    /// <summary>
    /// Reports whether an ad can show now. If it cannot, a load is requested so a later check may
    /// succeed.
    /// </summary>
    public bool AdReady(ServiceAdsArgs.AdType type)
    {
        bool Ready = false;
        
        switch (type)
        {
            case ServiceAdsArgs.AdType.Rewarded:
                Ready = Tapdaq.AdManager.IsRewardedVideoReady("rewarded-video");
                if (!Ready) Tapdaq.AdManager.LoadRewardedVideo("rewarded-video");
                break;
            case ServiceAdsArgs.AdType.InterstialVideo:
                Ready = Tapdaq.AdManager.IsVideoReady("video-interstitial");
                if (!Ready) Tapdaq.AdManager.LoadVideo("video-interstitial");
                break;
            case ServiceAdsArgs.AdType.Offerwall:
                Ready = placement.IsContentReady();
                if (!Ready) placement.RequestContent();
                break;
        }

        return Ready;
    }

    public void RunAd(ServiceAdsArgs args)
    {
        // A second request gets an immediate "Duplicate Ad" error, and the ad already running is
        // left alone.
        if (CurrentArgs != null)
        {
            DC.Error("Cannot start a new Ad, one already running?");
            args.errorMessage = "Duplicate Ad";
            args.Invoke();
            return;
        }
        
        // Audio stays muted during the ad and is unmuted in AdClosed, AdError or OfferwallClosed.
        AudioManager.TempMute = true;
        CurrentArgs = args;
        string adtype = "";
        switch (args.adType)
        {
            case ServiceAdsArgs.AdType.Rewarded:
                args.placement = "rewarded-video";
                adtype = "Rewarded Video";
                Tapdaq.AdManager.ShowRewardVideo("rewarded-video");
                break;
            case ServiceAdsArgs.AdType.Offerwall:
                args.placement = "offerwall";
                adtype = "Offerwall";
                placement.ShowContent();
                break;
            // Both interstitial types use the video interstitial placement.
            default:
                args.placement = "video-interstitial";
                adtype = "Interstitial";
                Tapdaq.AdManager.ShowVideo("video-interstitial");
                break;
        }
        LogAdEvent("ad_requested", adtype , args.placement);
    }

    void LoadOfferWall()
    {
        // Creates the placement once and reuses it for later requests.
        if (placement == null) placement = TJPlacement.CreatePlacement("offerwall");
        placement.RequestContent();
    }

    void OfferwallClosed(TJPlacement placement)
    {
        DC.Log("\n--OFFERWALL closed called?--\n");
        // Ignores dismissals of other Tapjoy placements.
        if (this.placement == placement)
        {
            LogAdEvent("offerwall_close", "", "");
            DC.Log("\n\n--OFFERWALL Closed--\n\n");
            AudioManager.TempMute = false;
            CurrentArgs.Completed = true;

            var args = CurrentArgs;
            CurrentArgs = null;
            args.Invoke();
            // Fetches the balance so offerwall earnings are converted into coins, then requests
            // fresh content for the next showing.
            Tapjoy.GetCurrencyBalance();
            LoadOfferWall();
        }
    }

    public static void UpdateTJBalance()
    {
        Tapjoy.GetCurrencyBalance();
    }

    public void OnApplicationPause(bool isPaused)
    {
        Tapdaq.AdManager.OnApplicationPause(isPaused);
    }
}
