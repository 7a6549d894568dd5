/*
 * Routes ad requests to the ad modules registered with the module manager, filtered by the
 * requested AdTypes flags. Utils.GetModules fetches the Ads category from the manager and casts
 * each entry to IAds. Every other method walks that list and uses only the modules whose Type
 * passes type.Has. Utils.LoadModules builds the module instances. Utils.SetTimeout sets the
 * per-module timeout that ShowAd reads while it polls a module that is not yet ready.
 */
using System;
using System.Collections.Generic;
using Norvelia.Core.Client.Modules;
using Norvelia.Core.Client.Modules.Ads;
using Norvelia.Core.Client.Utilities;
using Norvelia.Core.Shared.Utilities;

namespace Norvelia
{
    public static class Ads
    {
        #region Enumerations

        /// <summary>
        /// The values are distinct bits so callers can combine them; Unity | Google is 3 and
        /// selects both kinds of module.
        /// </summary>
        [Flags]
        public enum AdTypes
        {
            Unity = 1 << 0,
            Google = 1 << 1
        }

        /// <summary>
        /// ShowAd in this class reports Disabled, Unsupported, Ready and Failed itself; the
        /// handlers are also passed on to the modules.
        /// </summary>
        public enum AdState
        {
            Disabled,
            Unsupported,
            Ready,
            Failed,
            Skipped,
            Finished
        }

        #endregion
        public static class Utils
        {
            #region Public Methods

            /// <summary>
            /// Writes the timeout to every matching module. ShowAd compares it with elapsed
            /// realtimeSinceStartup, so it is a number of seconds. If no module matches, nothing
            /// changes.
            /// </summary>
            public static void SetTimeout(AdTypes type, float timeout)
            {
                List<IAds> modules = GetModules();
                foreach (IAds module in modules)
                {
                    if (!type.Has(module.Type))
                    {
                        continue;
                    }

                    module.timeout = timeout;
                }
            }

            /// <summary>
            /// Answers from the first matching module only; any later match is never asked. Returns
            /// false when no module is registered or none matches.
            /// </summary>
            public static bool IsSupported(AdTypes type)
            {
                List<IAds> modules = GetModules();
                foreach (IAds module in modules)
                {
                    if (!type.Has(module.Type))
                    {
                        continue;
                    }

                    return module.IsSupported();
                }

                return false;
            }
            /// <summary>
            /// Follows the same first-match rule as IsSupported, and passes zone through unchanged
            /// (null by default).
            /// </summary>
            public static bool IsReady(AdTypes type, string zone = null)
            {
                List<IAds> modules = GetModules();
                foreach (IAds module in modules)
                {
                    if (!type.Has(module.Type))
                    {
                        continue;
                    }

                    return module.IsReady(zone);
                }

                return false;
            }

            /// <summary>
            /// Unlike the queries, this loads on every matching module and hands the same handler
            /// to each of them.
            /// </summary>
            public static void LoadAd(AdTypes type, string zone = null, Action<AdState> onReadyHandler = null)
            {
                List<IAds> modules = GetModules();
                foreach (IAds module in modules)
                {
                    if (!type.Has(module.Type))
                    {
                        continue;
                    }

                    module.LoadAd(zone, onReadyHandler);
                }
            }
            /// <summary>
            /// Shows immediately on every matching module without checking support or readiness;
            /// the outer ShowAd is the one that does those checks and waits.
            /// </summary>
            public static void ShowAd(AdTypes type, string zone = null, Action<AdState> onCompleteHandler = null)
            {
                List<IAds> modules = GetModules();
                foreach (IAds module in modules)
                {
                    if (!type.Has(module.Type))
                    {
                        continue;
                    }

                    module.ShowAd(zone, onCompleteHandler);
                }
            }

            #endregion

            #region Module Methods

            /// <summary>
            /// Builds a new list on each call, so callers may change it freely. A registered module
            /// that is not IAds makes the cast throw InvalidCastException.
            /// </summary>
            public static List<IAds> GetModules()
            {
                var list = new List<IAds>();
                List<IModule> modules = global::Norvelia.Core.Client.Modules.Manager.GetModules(Modules.Ads);
                if (modules == null)
                {
                    return list;
                }

                foreach (IModule module in modules)
                {
                    list.Add((IAds)module);
                }

                return list;
            }

            /// <summary>
            /// Creates a module for each supported ad type.
            /// </summary>
            /// <returns>Returns the list of all created modules.</returns>
            public static List<IModule> LoadModules()
            {
                var list = new List<IModule>();
                // Enum.GetValues yields each declared value in ascending order. Only Unity has a
                // case, so the result is a single UnityAds and Google adds nothing.
                var types = Enum.GetValues(typeof(AdTypes));
                foreach (AdTypes type in types)
                {
                    switch (type)
                    {
                        case AdTypes.Unity: list.Add(new UnityAds()); break;
                    }
                }

                return list;
            }

            #endregion
        }

        /// <summary>
        /// Checks support, then readiness, then shows. If the ad is not ready it polls until it is
        /// ready or until module.timeout seconds pass, and reports Failed on timeout. Note that
        /// onReadyHandler and onCompleteHandler are listed in the opposite order to Utils.ShowAd's
        /// parameters.
        /// </summary>
        public static void ShowAd(AdTypes type, Action<AdState> onReadyHandler = null, Action<AdState> onCompleteHandler = null, string zone = null)
        {
            global::System.Collections.Generic.List<global::Norvelia.Core.Client.Modules.Ads.IAds> modules = Utils.GetModules();
            foreach (Norvelia.Core.Client.Modules.Ads.IAds module in modules)
            {
                if (!type.Has(module.Type))
                {
                    continue;
                }

                if (module == null)
                {
                    onCompleteHandler?.Invoke(AdState.Disabled);
                    return;
                }

                // make sure they can actually play ads
                if (!module.IsSupported())
                {
                    // Returning here also ends the foreach, so later matching modules are not
                    // tried.
                    onCompleteHandler?.Invoke(AdState.Unsupported);
                    return;
                }

                // only wait until ready if it's currently not ready
                if (!module.IsReady(zone))
                {
                    // have some kind of timeout
                    float startTime = UnityEngine.Time.realtimeSinceStartup;
                    // The lambda runs repeatedly; returning true keeps waiting and returning false
                    // stops. On readiness it calls ShowAd again instead of showing directly, so
                    // support and readiness are checked afresh before onReadyHandler fires.
                    ThreadedDelegate.ExecuteUpdateLoop(() =>
                    {
                        // keep checking if ready until timeout
                        if (module.IsReady(zone))
                        {
                            ShowAd(type, onReadyHandler, onCompleteHandler, zone);
                            return false;
                        }

                        // check for timeout
                        if (UnityEngine.Time.realtimeSinceStartup - startTime > module.timeout)
                        {
                            onCompleteHandler?.Invoke(AdState.Failed);
                            return false;
                        }

                        // not ready yet, keep waiting
                        return true;
                    });
                    // Leaves the method while the wait is pending, so no later module is handled
                    // in this call.
                    return;
                }

                // signal that it's ready
                onReadyHandler?.Invoke(AdState.Ready);

                // ready, play ad
                module.ShowAd(zone, onCompleteHandler);
            }
        }
    }
}
