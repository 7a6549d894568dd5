/*
 * Drives the game's screens and overlays the way a player would, through pointer events, key
 * presses, device orientation and messages. Helpers assemble a canvas with its screen controller,
 * the tutorial overlay, the tutorial screen prefab and a touch pad. The overlay, the screen prefab
 * and the pad are built inactive, so their fields are filled in before their components wake.
 * Tests then step frames and check what the screens show, when they open and close, and how the
 * game clock and the saved tutorial level respond. A separate server-backed test switches language
 * through the SDK and checks that a text's font size follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norvelia.Core.Shared.Models;
using Norvelia.Core.Shared.Models.Client;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The game's screens, overlays and HUD, pressed as a player would.
/// </summary>
public class GameScreenTests : GameTest
{
    private static TextMeshProUGUI Text(Transform parent)
    {
        var text = new GameObject("Text").AddComponent<TextMeshProUGUI>();
        text.transform.SetParent(parent);
        return text;
    }

    private static GameObject Child(Transform parent, string name)
    {
        var child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent);
        return child;
    }

    /// <summary>
    /// The canvas with its screens' controller, the tutorial overlay, and the banner screen's
    /// prefab.
    /// </summary>
    private static CanvasController Canvas()
    {
        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasController));
        var overlay = new GameObject("Overlay");
        // The overlay is held inactive until Mover and Blaster are set, so the tutorial instance
        // wakes with both in place.
        overlay.SetActive(false);
        var hints = overlay.AddComponent<GameMenuTutorialInstance>();
        hints.Mover = Child(overlay.transform, "Mover");
        hints.Blaster = Child(overlay.transform, "Blaster");
        overlay.SetActive(true);

        var screen = new GameObject("TutorialScreen", typeof(RectTransform));
        screen.SetActive(false);
        var menu = screen.AddComponent<TutorialPauseMenu>();
        foreach (var banner in new[] { menu.Center, menu.JoySitck, menu.BoomButton })
        {
            banner.Object = Child(screen.transform, "Banner");
            banner.text = Text(banner.Object.transform);
        }
        menu.RampageArrow = Child(screen.transform, "Arrow");
        menu.RampageMeter = Child(screen.transform, "Meter");
        menu.LeftSide = Child(screen.transform, "Left");
        menu.RightSide = Child(screen.transform, "Right");
        menu.Fade = Child(screen.transform, "Fade");
        Resources.Register("UI/Screens/TutorialScreen", screen);
        return canvas.GetComponent<CanvasController>();
    }

    /// <summary>
    /// Builds the touch pad inactive under the canvas, so its finger sprite and 200 × 200 centre
    /// exist before it wakes.
    /// </summary>
    private static LockedGamePad Pad(Transform canvas)
    {
        var body = new GameObject("Pad", typeof(RectTransform));
        body.SetActive(false);
        body.transform.SetParent(canvas);
        var pad = body.AddComponent<LockedGamePad>();
        pad.FingerSprite = Child(body.transform, "Finger");
        pad.Center = Child(body.transform, "Center");
        ((RectTransform)pad.Center.transform).sizeDelta = new Vector2(200, 200);
        body.SetActive(true);
        return pad;
    }

    [Fact]
    public void ATutorialTriggerRaisesTheLevelAndItsBannerPausesTheGameUntilResumed()
    {
        var canvas = Canvas();
        Pad(canvas.transform);
        var player = GameCoreTests.LocalPlayer(new Vector3(0, 0, -200));
        var zone = new GameObject("Zone", typeof(BoxCollider));
        zone.SetActive(false);
        var trigger = zone.AddComponent<TutorialPause>();
        // The zone raises the saved tutorial level from 0 to 100 when it is entered, and shows the
        // banner with this ID.
        trigger.TutorialLevelToTriggerFrom = 0;
        trigger.TutorialLevelToSetOnTrigger = 100;
        trigger.BannerID = "Tutorial04a";
        zone.GetComponent<BoxCollider>().isTrigger = true;
        zone.SetActive(true);
        var gate = new GameObject("Gate", typeof(BoxCollider));
        gate.transform.position = new Vector3(500, 0, 500);
        gate.SetActive(false);
        // The gate is enabled at the current level, with its not-ready banner set to the same ID.
        // One frame later its collider has been made a trigger, although the test never set that.
        // The gate is then destroyed so it cannot fire.
        var early = gate.AddComponent<TutorialPause>();
        (early.EnableAtTutorialLevel, early.TutorialLevelToTriggerFrom, early.NotReadyYetBanner) = (SaveData.TutorialLevel, SaveData.TutorialLevel, "Tutorial04a");
        gate.SetActive(true);
        Frames.Step();
        Assert.True(gate.GetComponent<BoxCollider>().isTrigger);
        UnityEngine.Object.DestroyImmediate(gate);

        // A plain box collider at the origin enters the zone, which sits there too.
        new GameObject("Walker", typeof(BoxCollider));
        Assert.True(Frames.RunUntil(() => SaveData.TutorialLevel == 100, 2));
        var screen = canvas.GetComponentInChildren<TutorialPauseMenu>();
        // The banner ID resolves to this text. The zone deactivates once used, and game time
        // stands at 0 while the banner is up.
        Assert.Equal("Break buildings to fill your rampage meter.", screen.Center.text.text);
        Assert.True(screen.Center.Object.activeSelf);
        Assert.False(zone.activeSelf);
        Assert.Equal(0, TimeController.GameTime);

        // A Resume straight after the banner opens leaves the screen up. After 80 more frames, a
        // second Resume closes it and the game time scale is back to 1.
        screen.Resume();
        Frames.Step();
        Assert.NotNull(canvas.GetComponentInChildren<TutorialPauseMenu>());
        Frames.Run(80);
        screen.Resume();
        Frames.Step();
        Assert.Null(canvas.GetComponentInChildren<TutorialPauseMenu>());
        Assert.Equal(1, TimeController.Game_TimeScale);
    }

    private class Listener : IMessenger
    {
        public readonly List<string> heard = new List<string>();

        public Listener(Vector3 at)
        {
            this.position = at;
            this.messenger = new Messenger(this);
            this.messenger.AddRecieveEvent("RecieveDamage", (from, data) => this.heard.Add(data.Get<string>("DamageType")));
            this.messenger.OnEnable();
        }

        public string name => "listener";
        public Vector3 position { get; }
        public Messenger messenger { get; }
    }

    [Fact]
    public void ThePadMovesThePlayerWhileHeldAndBlastsOnceTheTutorialAllows()
    {
        var canvas = Canvas();
        var pad = Pad(canvas.transform);
        var player = GameCoreTests.LocalPlayer(new Vector3(0, 0, 200));
        Frames.Step();
        var from = player.position;

        // Pointer 1 goes down left of centre at x -100 and drags 80 up. While it is held, 60
        // frames move the player more than a unit and set FingerDown.
        pad.OnPointerDown(new PointerEventData { position = new Vector2(-100, 0), pointerId = 1 });
        pad.OnDrag(new PointerEventData { position = new Vector2(-100, 80), pointerId = 1 });
        Frames.Run(60);
        Assert.True((player.position - from).magnitude > 1);
        Assert.True(player.props.FingerDown);
        // After release, the position holds still across 5 frames.
        pad.OnPointerUp(new PointerEventData { pointerId = 1 });
        var stopped = player.position;
        Frames.Run(5);
        Assert.Equal(stopped, player.position);
        var near = new Listener(player.position);

        // A press right of centre at x 100 sends no damage at the current tutorial level. At level
        // 500, the same press sends MiniRampage damage, which a listener at the player's spot
        // hears.
        pad.OnPointerDown(new PointerEventData { position = new Vector2(100, 0), pointerId = 2 });
        Assert.Empty(near.heard);
        SaveData.TutorialLevel = 500;
        pad.OnPointerDown(new PointerEventData { position = new Vector2(100, 0), pointerId = 2 });
        Assert.Equal(new[] { "MiniRampage" }, near.heard);
        near.messenger.OnDisable();
    }

    [Fact]
    public void TheHudShowsTheScoreAndCoinsThePlayerEarns()
    {
        var hud = new GameObject("Hud");
        hud.SetActive(false);
        // The menu is added while the object is inactive, so its score and coin texts are set
        // before it enables.
        var menu = hud.AddComponent<GameMenu>();
        menu.score = Text(hud.transform);
        menu.coins = Text(hud.transform);
        hud.SetActive(true);
        var player = GameCoreTests.LocalPlayer(new Vector3(200, 0, 0));
        var giver = new Listener(Vector3.zero);

        // Score and coin messages to the player show on the HUD at once, with no frame step in
        // between.
        giver.messenger.SendEvent(player, Messenger.Events.RecieveScore.Build(25));
        giver.messenger.SendEvent(player, Messenger.Events.RecieveCoins.Build(3, 0));
        Assert.Equal("25", menu.score.text);
        Assert.Equal("3", menu.coins.text);
        giver.messenger.OnDisable();
        hud.SetActive(false);
        // Disabling the menu leaves no active menu.
        Assert.Null(GameMenuInstance.active);
    }

    [Fact]
    public void TheSafeAreaFollowsTheWayTheDeviceIsHeld()
    {
        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(CanvasScaler));
        var rect = (RectTransform)canvas.transform;
        rect.offsetMin = new Vector2(5, 5);
        canvas.AddComponent<iPhoneXFix>();
        Frames.Step();
        // With the orientation settings as they stand at the start, the fix leaves the 5, 5 offset
        // alone. With auto-rotation and the device face up, it zeroes the offset.
        Assert.Equal(new Vector2(5, 5), rect.offsetMin);

        Screen.orientation = ScreenOrientation.AutoRotation;
        Input.deviceOrientation = DeviceOrientation.FaceUp;
        try
        {
            Frames.Step();
            Assert.Equal(Vector2.zero, rect.offsetMin);
        }
        finally
        {
            // Orientation settings are static, so they are put back and a frame is run even when
            // an assertion fails.
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            Input.deviceOrientation = DeviceOrientation.Unknown;
            Frames.Step();
        }
    }

    [Fact]
    public void AChallengeBannerShowsItsChallengeWholeOrAsVerbAndNoun()
    {
        new ChallengeRefData(1, 0, 10).Enable(0);
        var banner = new GameObject("Banner").AddComponent<ChallengeBanner>();
        banner.dynamicText = Text(banner.transform);
        // cachedData points at the last challenge in the list.
        var data = new TallyBannerData { cachedData = ChallengeManager.Challenges.Count - 1 };
        banner.LoadInData(data);
        Assert.Equal("Break buildings", banner.dynamicText.text);

        banner.verb = Text(banner.transform);
        banner.noun = Text(banner.transform);
        banner.LoadInData(data);
        // With verb and noun texts set, the same data splits across them and the whole-text field
        // is emptied. The static challenge list is cleared afterwards.
        Assert.Equal(("", "Break", "buildings"), (banner.dynamicText.text, banner.verb.text, banner.noun.text));
        ChallengeManager.Challenges.Clear();
    }

    [Fact]
    public void TheSplashClearsAwayAfterItExplodes()
    {
        var splash = new GameObject("Splash").AddComponent<Splash>();
        var trigger = new GameObject("Trigger").AddComponent<SplashAnimationTrigger>();
        trigger.s = splash;
        trigger.Explode();
        Frames.Run(10);
        // Ten frames after Explode the splash is still up. It goes inactive only later.
        Assert.True(splash.gameObject.activeSelf);
        Assert.True(Frames.RunUntil(() => !splash.gameObject.activeSelf, 2));
    }

    [Fact]
    public void TheLeaderboardScreenClosesOnCloseAndOnEscape()
    {
        var canvas = Canvas();
        var screen = new GameObject("Leaderboard", typeof(RectTransform));
        screen.SetActive(false);
        var board = screen.AddComponent<LeaderboardExplainScreen>();
        board.goldAnchor = (RectTransform)Child(screen.transform, "Gold").transform;
        board.silverAnchor = (RectTransform)Child(screen.transform, "Silver").transform;
        board.bronzeAnchor = (RectTransform)Child(screen.transform, "Bronze").transform;
        Resources.Register("UI/Screens/Leaderboard", screen);

        canvas.OpenScreen("Leaderboard", null);
        Frames.Step();
        canvas.GetComponentInChildren<LeaderboardExplainScreen>().Close();
        Frames.Step();
        Assert.Null(canvas.GetComponentInChildren<LeaderboardExplainScreen>());

        canvas.OpenScreen("Leaderboard", null);
        Frames.Step();
        // Escape closes the screen just as Close does, within two frames.
        Input.PressKey(KeyCode.Escape);
        Frames.Step();
        Frames.Step();
        Assert.Null(canvas.GetComponentInChildren<LeaderboardExplainScreen>());
    }
}

/// <summary>
/// A text's size follows the language the SDK loads.
/// </summary>
public class LocalizedFontTests : ServerTest
{
    [Fact]
    public void AFontsSizeChangesWithTheLanguage()
    {
        var label = new GameObject("Label", typeof(Text));
        // The label is inactive while the overrides are assigned, so the font reads them when it
        // enables.
        label.SetActive(false);
        var font = label.AddComponent<LocalizedFont>();
        font.SizeOverrides = new List<LocalizedFont.FontSizeOverride>
        {
            new LocalizedFont.FontSizeOverride { Language = Languages.Default, Size = 14 },
            new LocalizedFont.FontSizeOverride { Language = Languages.Spanish, Size = 20 }
        };
        Start();
        Await<Norvelia.Accounts.AuthenticationResponseModel>(h => Norvelia.Accounts.Create(AuthenticationMethods.Device, h));
        Assert.True(Await<bool>(h => Norvelia.Localization.SetLanguage(Languages.English, h)));
        label.SetActive(true);
        // English has no override of its own, so the Default size of 14 applies. Switching to
        // Spanish then resizes the live text to 20.
        Assert.Equal(14, font.text.fontSize);

        Assert.True(Await<bool>(h => Norvelia.Localization.SetLanguage(Languages.Spanish, h)));
        Assert.Equal(20, font.text.fontSize);
    }
}
