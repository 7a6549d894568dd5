/*
 * Shows Unity Ads through IAds and IModule. OnLoad reads the Settings/Ads asset and copies
 * LoadTimeOut into timeout. LoadAd then polls readiness through ThreadedDelegate.ExecuteUpdateLoop
 * until the zone is ready or timeout seconds pass. ShowAd maps the service's show result onto
 * AdState. OnLoad must run before LoadAd, or timeout is still 0.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;
using static Norvelia.Ads;
using Norvelia.Core.Client.Modules;
using Norvelia.Core.Client.Modules.Ads;
using Norvelia.Core.Client.Utilities;

namespace Norvelia.Core.Client.Modules.Ads
{
    /// <summary>
    /// An ad module over the Unity Ads service: readiness and showing are the service's.
    /// </summary>
    public class UnityAds : IAds, IModule
    {
        [HideInInspector]
        public AdsSettings cachedSettings;

        AdTypes IAds.Type { get { return AdTypes.Unity; } }

        #region Statics

        public bool running
        {
            get; set;
        }

        public float timeout
        {
            get; set;
        }

        #endregion // Statics

        public void SetTimeout(float timeout)
        {
            this.timeout = timeout;
        }

        public bool IsSupported()
        {
            return Advertisement.isSupported;
        }

        public bool IsReady(string zone = null)
        {
            return Advertisement.IsReady(zone);
        }

        public void LoadAd(string zone = null, Action<AdState> onReadyHandler = null)
        {
            // Taken once, so each poll measures from the call. Example: with timeout 5, a zone
            // that becomes ready at 3 seconds reports Ready, and one still not ready past 5
            // seconds reports Failed.
            var startTime = DateTime.Now;

            ThreadedDelegate.ExecuteUpdateLoop(()=>
            {
                // Readiness is tested before the limit, so a zone that is ready on the poll that
                // also passes the limit still counts as Ready. The callback returns false once it
                // has reported and true while it is still waiting.
                if (IsReady(zone))
                {
                    if (onReadyHandler != null)
                    {
                        onReadyHandler(AdState.Ready);
                    }
                    return false;
                }

                if ((DateTime.Now - startTime).TotalSeconds > timeout)
                {
                    if (onReadyHandler != null)
                    {
                        onReadyHandler(AdState.Failed);
                    }
                    return false;
                }

                return true;
            });
        }

        public void ShowAd(string zone = null, Action<AdState> onCompleteHandler = null)
        {
            // Finished and Skipped pass through unchanged; any other ShowResult becomes Failed.
            Advertisement.Show(zone, new ShowOptions
            {
                resultCallback = result => onCompleteHandler?.Invoke(result == ShowResult.Finished ? AdState.Finished : result == ShowResult.Skipped ? AdState.Skipped : AdState.Failed)
            });
        }

        #region IModule

        public void OnLoad()
        {
            // Resources.Load gives null if Settings/Ads is missing, and reading LoadTimeOut on the
            // next line then throws.
            cachedSettings = (AdsSettings)Resources.Load(string.Format("{0}Ads", "Settings/"), typeof(AdsSettings));

            SetTimeout(cachedSettings.LoadTimeOut);
        }

        public void OnUnload() { }

        #endregion // IModule
    }
}
