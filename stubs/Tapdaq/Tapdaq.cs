// Stand-in for the Tapdaq ads SDK: it starts with the consent it is given and loads its config at
// once, an ad it loads is ready, and an ad shown stays on screen for a second, is watched to the
// end and closes. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Tapdaq
{
    public enum TDStatus
    {
        TRUE, FALSE, UNKNOWN
    }

    public class TDError
    {
        public int code;
        public string message;
    }

    public class TDAdEvent
    {
        public string adType;
        public string tag;
        public string message;
        public TDError error;

        public bool IsRewardedVideoEvent()
        {
            return this.adType == "REWARD_AD";
        }
    }

    public class TDVideoReward
    {
        public bool RewardValid;
    }

    public static class TDCallbacks
    {
        public static Action<TDVideoReward> RewardVideoValidated;
        public static Action<TDAdEvent> AdClosed;
        public static Action<TDAdEvent> AdError;
        public static Action<TDAdEvent> AdDidDisplay;
        public static Action<TDAdEvent> AdClicked;
        public static Action<TDAdEvent> AdNotAvailable;
        public static Action<TDAdEvent> AdAvailable;
        public static Action<Dictionary<string, object>> CustomEvent;
        public static Action TapdaqConfigLoaded;
        public static Action<TDError> TapdaqConfigFailedToLoad;
    }

    public static class AdManager
    {
        private static readonly HashSet<string> loaded = new HashSet<string>();
        private static bool started;

        public static TDStatus UserSubjectToGDPR { get; private set; } = TDStatus.UNKNOWN;

        public static bool ConsentGiven { get; private set; }

        public static void SetUserSubjectToGDPR(TDStatus status)
        {
            UserSubjectToGDPR = status;
        }

        public static void SetConsentGiven(bool consent)
        {
            ConsentGiven = consent;
        }

        /// <summary>
        /// ageRestrictedUser is ignored in this stub, unlike the Tapdaq SDK, which applies it.
        /// </summary>
        public static void InitWithConsent(TDStatus subjectToGDPR, TDStatus consent, TDStatus ageRestrictedUser)
        {
            UserSubjectToGDPR = subjectToGDPR;
            ConsentGiven = consent == TDStatus.TRUE;
            started = true;
            TDCallbacks.TapdaqConfigLoaded?.Invoke();
        }

        public static void LoadRewardedVideo(string tag)
        {
            Load("REWARD_AD", tag);
        }

        public static void LoadVideo(string tag)
        {
            Load("VIDEO", tag);
        }

        public static bool IsRewardedVideoReady(string tag)
        {
            return loaded.Contains("REWARD_AD" + tag);
        }

        public static bool IsVideoReady(string tag)
        {
            return loaded.Contains("VIDEO" + tag);
        }

        public static void ShowRewardVideo(string tag)
        {
            Show("REWARD_AD", tag);
        }

        public static void ShowVideo(string tag)
        {
            Show("VIDEO", tag);
        }

        public static void OnApplicationPause(bool isPaused)
        {
            Debug.Log("Tapdaq: paused " + isPaused);
        }

        private static void Load(string adType, string tag)
        {
            var ad = new TDAdEvent { adType = adType, tag = tag, message = "loaded" };
            if (!started)
            {
                ad.message = "not started";
                ad.error = new TDError { code = 1, message = "Tapdaq has not started" };
                TDCallbacks.AdNotAvailable?.Invoke(ad);
                return;
            }
            loaded.Add(adType + tag);
            TDCallbacks.AdAvailable?.Invoke(ad);
        }

        private static void Show(string adType, string tag)
        {
            var ad = new TDAdEvent { adType = adType, tag = tag };
            if (!loaded.Remove(adType + tag))
            {
                ad.error = new TDError { code = 2, message = "No ad loaded for " + tag };
                TDCallbacks.AdError?.Invoke(ad);
                TDCallbacks.AdClosed?.Invoke(ad);
                return;
            }
            var screen = new GameObject("Tapdaq Ad").AddComponent<AdScreen>();
            UnityEngine.Object.DontDestroyOnLoad(screen.gameObject);
            screen.StartCoroutine(screen.Play(ad));
        }

        private class AdScreen : MonoBehaviour
        {
            public IEnumerator Play(TDAdEvent ad)
            {
                TDCallbacks.AdDidDisplay?.Invoke(ad);
                yield return new WaitForSeconds(1);
                if (ad.IsRewardedVideoEvent())
                {
                    TDCallbacks.RewardVideoValidated?.Invoke(new TDVideoReward { RewardValid = true });
                }
                TDCallbacks.AdClosed?.Invoke(ad);
                Destroy(this.gameObject);
            }
        }
    }
}
