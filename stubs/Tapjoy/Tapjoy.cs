// Stand-in for the Tapjoy SDK: it connects at once with any key; the player's balance of the
// offerwall currency is kept here as the Tapjoy server would keep it (a host or test credits the
// offers completed); the offerwall shows for a second, then the player dismisses it. Nothing is
// drawn or sent.
using System;
using System.Collections;
using UnityEngine;

namespace TapjoyUnity
{
    public static class Tapjoy
    {
        private const string Currency = "Coins";

        public static Action OnConnectSuccess;
        public static Action OnConnectFailure;
        public static Action<string, int> OnGetCurrencyBalanceResponse;
        public static Action<string, int> OnSpendCurrencyResponse;
        public static Action<string> OnSpendCurrencyResponseFailure;

        /// <summary>
        /// The player's balance on the Tapjoy server: completed offers add to it.
        /// </summary>
        public static int Balance { get; set; }

        public static bool IsConnected { get; private set; }

        public static void Connect(string sdkKey)
        {
            IsConnected = true;
            OnConnectSuccess?.Invoke();
        }

        /// <summary>
        /// This stub ignores the flag and does nothing, unlike the Tapjoy SDK, where it turns on
        /// the SDK's debug logging.
        /// </summary>
        public static void SetDebugEnabled(bool enabled)
        {
        }

        public static void GetCurrencyBalance()
        {
            OnGetCurrencyBalanceResponse?.Invoke(Currency, Balance);
        }

        public static void SpendCurrency(int amount)
        {
            if (amount > Balance)
            {
                OnSpendCurrencyResponseFailure?.Invoke("Balance too low");
                return;
            }
            Balance -= amount;
            OnSpendCurrencyResponse?.Invoke(Currency, Balance);
        }
    }

    public class TJPlacement
    {
        public static Action<TJPlacement> OnContentShow;
        public static Action<TJPlacement> OnContentDismiss;

        private readonly string name;
        private bool ready;

        private TJPlacement(string name)
        {
            this.name = name;
        }

        public static TJPlacement CreatePlacement(string name)
        {
            return new TJPlacement(name);
        }

        public string GetName()
        {
            return this.name;
        }

        public bool IsContentReady()
        {
            return this.ready;
        }

        /// <summary>
        /// This stub marks content ready at once whenever the SDK counts as connected, and fires no
        /// request callbacks; the Tapjoy SDK instead fetches the content from its server
        /// asynchronously and reports the outcome later.
        /// </summary>
        public void RequestContent()
        {
            this.ready = Tapjoy.IsConnected;
        }

        public void ShowContent()
        {
            if (!this.ready)
            {
                return;
            }
            this.ready = false;
            var screen = new GameObject("Tapjoy " + this.name).AddComponent<ContentScreen>();
            UnityEngine.Object.DontDestroyOnLoad(screen.gameObject);
            screen.StartCoroutine(screen.Play(this));
        }

        private class ContentScreen : MonoBehaviour
        {
            public IEnumerator Play(TJPlacement placement)
            {
                OnContentShow?.Invoke(placement);
                yield return new WaitForSeconds(1);
                OnContentDismiss?.Invoke(placement);
                Destroy(this.gameObject);
            }
        }
    }

    public abstract class TapjoyRuntimeCallbacks
    {
        public abstract string GetFyberUserId();
    }
}

namespace TapjoyUnity.Internal.UnityCompat
{
    public class SceneCompat
    {
        public SceneCompat(object scene, bool isValid, int buildIndex, string name, string path)
        {
            this.scene = scene;
            this.isValid = isValid;
            this.buildIndex = buildIndex;
            this.name = name;
            this.path = path;
        }

        public object scene { get; }

        public bool isValid { get; }

        public int buildIndex { get; }

        public string name { get; }

        public string path { get; }
    }
}

namespace TapjoyUnity.Internal
{
    using TapjoyUnity.Internal.UnityCompat;

    /// <summary>
    /// What the SDK is told of the engine's scenes; it keeps the scene last loaded.
    /// </summary>
    public static class UnityDependency
    {
        public static Func<int> sceneCount;
        public static Func<SceneCompat> GetActiveScene;
        public static Func<int, SceneCompat> GetSceneAt;
        public static Func<object, string> ToJson;

        public static SceneCompat LoadedScene { get; private set; }

        public static void OnActiveSceneChanged(SceneCompat oldScene, SceneCompat newScene)
        {
            LoadedScene = newScene;
        }

        public static void OnSceneLoaded(SceneCompat scene, int mode)
        {
            LoadedScene = scene;
        }

        public static void OnSceneUnloaded(SceneCompat scene)
        {
            LoadedScene = null;
        }
    }
}
