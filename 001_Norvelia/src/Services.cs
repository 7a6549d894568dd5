using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The game's named assets (particles, props), from Resources/AssetCatalog; a name whose art is
/// missing gives null.
/// </summary>
public static class AssetCatalog
{
    public static GameObject Instantiate(string name)
    {
        var asset = string.IsNullOrEmpty(name) ? null : Resources.Load<GameObject>("AssetCatalog/" + name);
        return asset == null ? null : UnityEngine.Object.Instantiate(asset);
    }

    public static GameObject Instantiate(string name, Vector3 position)
    {
        var created = Instantiate(name);
        if (created != null)
        {
            created.transform.position = position;
        }
        return created;
    }
}

/// <summary>
/// Sound effects by name, muted by the player's setting or for a while (during an ad).
/// </summary>
public static class AudioManager
{
    public static bool MuteSFX;

    public static bool TempMute { get; set; }

    public static void PlaySoundEffect(string name, Vector3 position)
    {
        if (!MuteSFX && !TempMute)
        {
            AudioLibrary.SpawnSoundAtPoint(name, position, null);
        }
    }
}

/// <summary>
/// Plays sounds by name from Resources/Audio on pooled sources; a source goes back to its pool
/// when its sound ends, unless the caller keeps it.
/// </summary>
public static class AudioLibrary
{
    private static readonly Pool<AudioItem.PooledAudio> pool = new Pool<AudioItem.PooledAudio>();

    /// <summary>
    /// The source is handed to onPlaying; without one it returns to the pool when the sound ends.
    /// </summary>
    public static void SpawnSoundAtPoint(string name, Vector3 position, Action<AudioItem.PooledAudio> onPlaying)
    {
        var item = pool.GetNext() ?? new AudioItem.PooledAudio(pool);
        item.Audio.transform.position = position;
        item.Audio.clip = Resources.Load<AudioClip>("Audio/" + name);
        item.Audio.Play();
        if (onPlaying != null)
        {
            onPlaying(item);
        }
        else
        {
            Tools_Shared.CoroutinePump.StartCoroutine(ReturnWhenDone(item));
        }
    }

    private static IEnumerator ReturnWhenDone(AudioItem.PooledAudio item)
    {
        yield return new WaitForSeconds(item.Audio.clip != null ? item.Audio.clip.length : 0);
        item.PoolObject();
    }
}

public static class AudioItem
{
    /// <summary>
    /// An audio source on an object of its own, kept in a pool.
    /// </summary>
    public class PooledAudio : PoolItem
    {
        public AudioSource Audio;

        public PooledAudio(Pool owner)
        {
            this.OwningPool = owner;
            var holder = new GameObject("Pooled Audio");
            UnityEngine.Object.DontDestroyOnLoad(holder);
            this.Audio = holder.AddComponent<AudioSource>();
        }

        public override void OnPushToPool()
        {
            this.Audio.Stop();
            this.Audio.gameObject.SetActive(false);
        }

        public override void OnPopFromPool()
        {
            this.Audio.gameObject.SetActive(true);
        }
    }
}

/// <summary>
/// On-screen notices: the one of highest priority shows for at least its minimum life, then
/// leaves and calls its onExit.
/// </summary>
public static class NotificationBanner
{
    public class BannerData
    {
        public int Priority;
        public string textID;
        public Action onExit;
        public float minimumLife = 2;
    }

    /// <summary>
    /// The notice showing now, or null.
    /// </summary>
    public static BannerData Current { get; private set; }

    private static Coroutine showing;

    /// <summary>
    /// A notice of at least the current one's priority takes its place at once; a lower one is
    /// dropped.
    /// </summary>
    public static void Set(BannerData data)
    {
        if (Current != null && data.Priority < Current.Priority)
        {
            return;
        }
        if (showing != null)
        {
            Tools_Shared.CoroutinePump.StopCoroutine(showing);
            Leave();
        }
        Current = data;
        showing = Tools_Shared.CoroutinePump.StartCoroutine(Show(data));
    }

    private static IEnumerator Show(BannerData data)
    {
        Debug.Log("Banner: " + Localization.Manager.Get(data.textID));
        yield return new WaitForSeconds(data.minimumLife);
        showing = null;
        Leave();
    }

    private static void Leave()
    {
        var left = Current;
        Current = null;
        left?.onExit?.Invoke();
    }
}

/// <summary>
/// The plug-in manager: it asks for the GDPR consent, then starts the ad and analytics plug-ins
/// once, sends game events to the analytics ones and tells the plug-ins when the app pauses.
/// </summary>
public class PM : MonoBehaviour
{
    public static readonly List<IPluginInitalize> Plugins = new List<IPluginInitalize>();

    private void Start()
    {
        StartCoroutine(GDPRConsentMenu.ConsentCheck(null, subjectToGDPR => StartPlugins()));
    }

    private static void StartPlugins()
    {
        if (Plugins.Count > 0)
        {
            return;
        }
        Plugins.AddRange(new IPluginInitalize[] { new TapDaq_Wrapper(), new FirebaseAnalytics(), new GoogleAnalytics(), new AdjustAnalytics(), new Facebook_Analytics() });
        foreach (var plugin in Plugins)
        {
            plugin.InitalizePlugin();
        }
    }

    private void OnApplicationPause(bool isPaused)
    {
        foreach (var plugin in Plugins.OfType<IPluginPause>())
        {
            plugin.OnApplicationPause(isPaused);
        }
    }

    /// <summary>
    /// Each analytics plug-in decides what to do with an event it is not ready for.
    /// </summary>
    public static void BroadcastAnalytics(string eventName, Dictionary<string, string> parameters)
    {
        foreach (var analytics in Plugins.OfType<IAnalyticsEvent>())
        {
            analytics.TrackEvent(eventName, parameters);
        }
    }
}

/// <summary>
/// Shows ads: whether one of a kind is ready, and running one.
/// </summary>
public interface IServiceAds
{
    bool AdReady(ServiceAdsArgs.AdType type);

    void RunAd(ServiceAdsArgs args);
}

/// <summary>
/// One ad asked for: its kind, where it showed, how it ended, and whom to tell when it has.
/// </summary>
public class ServiceAdsArgs
{
    public enum AdType
    {
        InterstialStatic,
        InterstialVideo,
        Rewarded,
        Offerwall
    }

    private readonly Action<ServiceAdsArgs> onDone;

    public ServiceAdsArgs(AdType adType, Action<ServiceAdsArgs> onDone)
    {
        this.adType = adType;
        this.onDone = onDone;
    }

    public AdType adType;
    public string placement;
    public bool Completed;
    public string errorMessage;

    public void Invoke()
    {
        this.onDone?.Invoke(this);
    }
}
