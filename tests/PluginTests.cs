/*
 * Starts the plug-in manager PM on a GameObject and checks what the ad and analytics plug-ins do,
 * reading what the SDK classes recorded, such as Adjust.Tracked, FirebaseAnalytics.Logged and
 * Tapjoy.Balance. Ad tests get the single IServiceAds plug-in from StartPlugins and record
 * completions through the callback given to RunAd. The GDPR test points the region lookup host at
 * a local server through NORVELIA_HOSTS. It starts the manager three times, clearing PlayerPrefs
 * and trueInitRun before the later starts. The finally block removes the host mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Norvelia.StandIn.Server;
using TapjoyUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The ad and analytics plug-ins as the plug-in manager starts them (once a run), and the GDPR
/// consent popup.
/// </summary>
public class PluginTests : GameTest
{
    /// <summary>
    /// Starts the plug-in manager; where the region cannot be looked up it starts the plug-ins,
    /// and Firebase is ready a frame later.
    /// </summary>
    private static IServiceAds StartPlugins()
    {
        new GameObject("Plugins").AddComponent<PM>();
        // The wait ends once the Firebase plug-in reports Initalized. Only then are ads and events
        // used.
        Assert.True(Frames.RunUntil(() => PM.Plugins.OfType<FirebaseAnalytics>().Any(p => p.InitalizeState == InitalizeState.Initalized)));
        return PM.Plugins.OfType<IServiceAds>().Single();
    }

    private static ServiceAdsArgs RunAd(IServiceAds ads, ServiceAdsArgs.AdType type, List<ServiceAdsArgs> done)
    {
        // Passing done.Add as the callback records each finished request in the order it finished.
        var args = new ServiceAdsArgs(type, done.Add);
        ads.RunAd(args);
        return args;
    }

    /// <summary>
    /// The parameters of the last event of that name Firebase logged, or null.
    /// </summary>
    private static Firebase.Analytics.Parameter[] FirebaseLogged(string name)
    {
        lock (Firebase.Analytics.FirebaseAnalytics.Logged)
        {
            // If no event has that name, LastOrDefault returns a default pair whose Value is null.
            return Firebase.Analytics.FirebaseAnalytics.Logged.LastOrDefault(e => e.Key == name).Value;
        }
    }

    [Fact]
    public void ThePluginsStartAndTheGamesEventsReachFirebase()
    {
        StartPlugins();
        Assert.Contains(com.adjust.sdk.Adjust.Tracked, e => e.eventToken == AdjustAnalytics.AppInstallHash);
        Assert.Contains(com.adjust.sdk.Adjust.Tracked, e => e.eventToken == AdjustAnalytics.AppLaunchHash);
        Assert.True(Tapjoy.IsConnected);
        Assert.Equal(InitalizeState.Initalized, PM.Plugins.OfType<GoogleAnalytics>().Single().InitalizeState);

        PM.BroadcastAnalytics("level_up", new Dictionary<string, string> { { "level", "2" } });
        Assert.True(Frames.RunUntil(() => FirebaseLogged("level_up") != null));
    }

    [Fact]
    public void TapjoyIsToldOfTheScenes()
    {
        new GameObject("Tapjoy").AddComponent<TapjoyUnity.Internal.TapjoyUnityInit>();
        // The active scene is Test because the base constructor sets NORVELIA_SCENE, and exactly
        // one scene is loaded.
        Assert.Equal("Test", TapjoyUnity.Internal.UnityDependency.GetActiveScene().name);
        Assert.Equal(1, TapjoyUnity.Internal.UnityDependency.sceneCount());
    }

    [Fact]
    public void AnEventIsHeldUntilFirebaseIsReady()
    {
        var firebase = new FirebaseAnalytics();
        firebase.InitalizePlugin();
        // The event is tracked right after InitalizePlugin. It must not be logged yet, but it must
        // be logged once frames have run.
        firebase.TrackEvent("held_event", new Dictionary<string, string>());
        Assert.Null(FirebaseLogged("held_event"));
        Assert.True(Frames.RunUntil(() => FirebaseLogged("held_event") != null));
    }

    [Fact]
    public void ARewardedAdCallsBackWhenWatchedAndRestoresTheAudio()
    {
        var ads = StartPlugins();
        var unlocks = CharacterUnlockManager.TVsetUnlock.currentValue;
        var done = new List<ServiceAdsArgs>();
        Assert.True(ads.AdReady(ServiceAdsArgs.AdType.Rewarded));
        var args = RunAd(ads, ServiceAdsArgs.AdType.Rewarded, done);
        // Audio is muted as soon as the rewarded ad starts.
        Assert.True(AudioManager.TempMute);

        // A second request while the first is running is rejected at once with Duplicate Ad. It is
        // therefore the first entry in done.
        var second = RunAd(ads, ServiceAdsArgs.AdType.Rewarded, done);
        Assert.Equal(new[] { second }, done);
        Assert.Equal("Duplicate Ad", second.errorMessage);

        // When the first ad finishes, it completes, the mute is lifted, and the TV set unlock
        // counter rises by exactly 1.
        Assert.True(Frames.RunUntil(() => done.Count == 2));
        Assert.Same(args, done[1]);
        Assert.True(args.Completed);
        Assert.False(AudioManager.TempMute);
        Assert.Equal(unlocks + 1, CharacterUnlockManager.TVsetUnlock.currentValue);
    }

    [Fact]
    public void AnInterstitialCompletesOnCloseAndReportsItsPlacement()
    {
        var ads = StartPlugins();
        var done = new List<ServiceAdsArgs>();
        Assert.True(ads.AdReady(ServiceAdsArgs.AdType.InterstialVideo));
        var args = RunAd(ads, ServiceAdsArgs.AdType.InterstialVideo, done);

        Assert.True(Frames.RunUntil(() => done.Count == 1));
        Assert.True(args.Completed);
        // The interstitial's request must be logged with its placement name as the ad_placement
        // parameter.
        Assert.Contains(FirebaseLogged("ad_requested"), p => p.Name == "ad_placement" && p.Value == "video-interstitial");
    }

    [Fact]
    public void TheOfferwallTurnsItsEarningsIntoCoins()
    {
        var ads = StartPlugins();
        var done = new List<ServiceAdsArgs>();
        Assert.True(ads.AdReady(ServiceAdsArgs.AdType.Offerwall));
        // A balance of 30 must become 30 coins in SaveData. The balance then drops to 0, and the
        // offerwall stays ready.
        Tapjoy.Balance = 30;
        var args = RunAd(ads, ServiceAdsArgs.AdType.Offerwall, done);

        Assert.True(Frames.RunUntil(() => done.Count == 1));
        Assert.True(args.Completed);
        Assert.Equal(30, SaveData.Coins);
        Assert.Equal(0, Tapjoy.Balance);
        Assert.True(ads.AdReady(ServiceAdsArgs.AdType.Offerwall));
    }

    [Fact]
    public void TheRegionLookupDecidesThePopupAndInTheEuTheConsentIsStoredOnlyWhenTicked()
    {
        using var server = new StandInServer();
        server.Start(0, 0);
        // Requests to the lookup host go to the local server's web port instead.
        Environment.SetEnvironmentVariable("NORVELIA_HOSTS", "www.geoplugin.net=127.0.0.1:" + server.WebPort);
        try
        {
            new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasController));
            var popup = new GameObject("Pop22_GDPR", typeof(RectTransform));
            var menu = popup.AddComponent<GDPRConsentMenu>();
            menu.checkIcon = popup.AddComponent<Image>();
            menu.continueButton = new GameObject("Continue", typeof(Button)).GetComponent<Button>();
            menu.continueButton.transform.SetParent(popup.transform);
            new GameObject("Label", typeof(TextMeshProUGUI)).transform.SetParent(menu.continueButton.transform);
            Resources.Register("UI/Screens/Pop22_GDPR", popup);

            new GameObject("Plugins").AddComponent<PM>();
            // With no region set for this address, the lookup ends without a GDPR requirement, and
            // no popup is added under the canvas.
            Assert.True(Frames.RunUntil(() => SaveData.GDPRStatusKnown));
            Assert.False(TapDaq_Wrapper.SubjectToGDPR);
            Assert.Null(CanvasController.self.GetComponentInChildren<GDPRConsentMenu>());

            // Clearing PlayerPrefs removes the stored GDPR status, and resetting trueInitRun
            // allows the ad setup to run again. Together they let this second start repeat the
            // lookup.
            PlayerPrefs.DeleteAll();
            server.Regions["127.0.0.1"] = new JObject { ["geoplugin_countryCode"] = "DE", ["geoplugin_inEU"] = 1 };
            TapDaq_Wrapper.trueInitRun = false;
            new GameObject("Plugins").AddComponent<PM>();
            Assert.True(Frames.RunUntil(() => CanvasController.self.GetComponentInChildren<GDPRConsentMenu>() != null));
            var shown = CanvasController.self.GetComponentInChildren<GDPRConsentMenu>();
            Assert.True(TapDaq_Wrapper.SubjectToGDPR);
            // The continue button starts disabled. Calling ContinueButton directly without the
            // tick must keep the popup open and leave the ad setup not run.
            Assert.False(shown.continueButton.enabled);
            shown.ContinueButton();
            Frames.Run(3);
            Assert.True(shown.gameObject.activeSelf);
            Assert.False(TapDaq_Wrapper.trueInitRun);

            // Ticking alone stores no consent. Consent is stored, the popup closes and the ad
            // setup runs only when Continue is pressed.
            shown.ToggleCheck();
            Assert.False(SaveData.GDPRConsentGiven);
            shown.ContinueButton();
            Frames.Run(3);
            Assert.False(shown.gameObject.activeSelf);
            Assert.True(SaveData.GDPRConsentGiven);
            Assert.True(Tapdaq.AdManager.ConsentGiven);
            Assert.Equal(Tapdaq.TDStatus.TRUE, Tapdaq.AdManager.UserSubjectToGDPR);
            Assert.True(TapDaq_Wrapper.trueInitRun);

            // A listener on a fresh free port answers the lookup with plain text instead of region
            // data. Even so, the third start must still run the ad setup.
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var busy = new System.Net.HttpListener();
            busy.Prefixes.Add("http://127.0.0.1:" + port + "/");
            busy.Start();
            busy.BeginGetContext(r => { var context = busy.EndGetContext(r); context.Response.OutputStream.Write(System.Text.Encoding.UTF8.GetBytes("busy, try later")); context.Response.Close(); }, null);
            Environment.SetEnvironmentVariable("NORVELIA_HOSTS", "www.geoplugin.net=127.0.0.1:" + port);
            PlayerPrefs.DeleteAll();
            TapDaq_Wrapper.trueInitRun = false;
            new GameObject("Plugins").AddComponent<PM>();
            Assert.True(Frames.RunUntil(() => TapDaq_Wrapper.trueInitRun));
        }
        finally
        {
            Environment.SetEnvironmentVariable("NORVELIA_HOSTS", null);
        }
    }
}
