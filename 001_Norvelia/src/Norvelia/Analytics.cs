/*
 * Forwards analytics calls such as events, transactions and user info to the analytics modules
 * registered with the module manager, filtered by AnalyticsTypes. Utils.GetModules fetches the
 * Analytics category and casts each entry to IAnalytics, and every forwarding method calls only
 * the modules whose Type passes type.Has. Utils.LoadModules decides which modules exist by reading
 * an AnalyticsSettings asset from Resources, so a module is created only when its setting is
 * enabled. The outer LogEvent wraps the category, action, label and value into a dictionary for
 * the module's generic LogEvent.
 */
using System;
using System.Collections.Generic;
using Norvelia.Core.Client.Modules;
using Norvelia.Core.Client.Modules.Analytics;
using UnityEngine;
using Norvelia.Core.Client.Modules.Data;
using Norvelia.Core.Shared.Utilities;

namespace Norvelia
{
    public static class Analytics
    {
        #region Enumerations
        
        /// <summary>
        /// Unity and Google are single bits so callers can OR them together; each method filters
        /// modules by passing this value to Has.
        /// </summary>
        [Flags]
        public enum AnalyticsTypes
        {
            Unity    = 1 << 0,
            Google   = 1 << 1,
            Firebase = 3,
        }

        /// <summary>
        /// Passed unchanged to each module's SetUserInfo; this class does not interpret it.
        /// </summary>
        public enum Gender
        {
            Male,
            Female,
            Unknown
        }

        #endregion
        public static class Utils
        {
            #region Custom Event Methods

            /// <summary>
            /// The same eventData dictionary instance is passed to every matching module, so a
            /// change one module makes is seen by the modules after it.
            /// </summary>
            public static void LogCustomEvent(AnalyticsTypes type, string eventLabel, Dictionary<string, object> eventData)
            {
                List<IAnalytics> modules = GetModules();
                foreach (IAnalytics module in modules)
                {
                    if (!type.Has(module.Type))
                    {
                        continue;
                    }

                    module.LogEvent(eventLabel, eventData);
                }
            }

            #endregion

            #region Transaction Methods

            /// <summary>
            /// Receipt-less variant; it calls the three-argument LogTransaction on each matching
            /// module.
            /// </summary>
            public static void LogTransaction(AnalyticsTypes type, string productId, float cost, string currencyType)
            {
                List<IAnalytics> modules = GetModules();
                foreach (IAnalytics module in modules)
                {
                    if (!type.Has(module.Type))
                    {
                        continue;
                    }

                    module.LogTransaction(productId, cost, currencyType);
                }
            }

            /// <summary>
            /// Receipt and signature are passed through as given; this method does not check them.
            /// </summary>
            public static void LogTransaction(AnalyticsTypes type, string productId, float cost, string currencyType, string receipt, string signature)
            {
                List<IAnalytics> modules = GetModules();
                foreach (IAnalytics module in modules)
                {
                    if (!type.Has(module.Type))
                    {
                        continue;
                    }

                    module.LogTransaction(productId, cost, currencyType, receipt, signature);
                }
            }

            #endregion

            #region User Methods

            /// <summary>
            /// Sets the same user id, gender and birth year on each matching module.
            /// </summary>
            public static void SetUserInfo(AnalyticsTypes type, string userId, Gender gender, int birthYear)
            {
                List<IAnalytics> modules = GetModules();
                foreach (IAnalytics module in modules)
                {
                    if (!type.Has(module.Type))
                    {
                        continue;
                    }

                    module.SetUserInfo(userId, gender, birthYear);
                }
            }

            #endregion

            #region Module Methods

            /// <summary>
            /// Returns a fresh list, or an empty one when the manager has no Analytics modules. A
            /// registered module that is not IAnalytics makes the cast throw.
            /// </summary>
            public static List<IAnalytics> GetModules()
            {
                var list = new List<IAnalytics>();
                List<IModule> modules = global::Norvelia.Core.Client.Modules.Manager.GetModules(Modules.Analytics);
                if (modules == null)
                {
                    return list;
                }
                
                foreach (IModule module in modules)
                {
                    list.Add((IAnalytics)module);
                }

                return list;
            }

            /// <summary>
            /// Creates the modules that were chosen to be enabled in the AnalyticsSettings.
            /// </summary>
            /// <returns>Returns the list of all created modules.</returns>
            public static List<IModule> LoadModules()
            {
                var list = new List<IModule>();
                // The format call yields the Resources path "Settings/Analytics". The cast is
                // applied to the result of Resources.Load, so a missing asset gives null rather
                // than an exception.
                AnalyticsSettings analyticSettings = (AnalyticsSettings)Resources.Load(string.Format("{0}Analytics", "Settings/"), typeof(AnalyticsSettings));
                if (analyticSettings == null)
                {
                    // Returning the empty list means no analytics module is created, and later
                    // calls find nothing to forward to.
                    Debug.LogWarning("Failed to load Norvelia.AnalyticsSettings. Disabling Analytics to prevent errors.");
                    return list;
                }

                var types = Enum.GetValues(typeof(AnalyticsTypes));
                // Each enum value adds a module only when it has a case here and its flag in the
                // settings is on. Values without a case add nothing.
                foreach (AnalyticsTypes type in types)
                {
                    switch (type)
                    {
                        case AnalyticsTypes.Unity:
                            if (analyticSettings.UnityAnalyticsEnabled)
                            {
                                list.Add(new UnityAnalytics());
                            }
                            break;
                        case AnalyticsTypes.Google:
                            if (analyticSettings.GoogleAnalyticsEnabled)
                            {
                                list.Add(new GoogleAnalytics());
                            }
                            break;
                    }
                }

                return list;
            }

            #endregion
        }

        /// <summary>
        /// Packs the four arguments into a new dictionary with the keys category, action, label and
        /// value, and sends label as the event name. value defaults to 0. Each matching module gets
        /// its own dictionary, because it is built inside the loop.
        /// </summary>
        public static void LogEvent(AnalyticsTypes type, string category, string action, string label, int value = 0)
        {
            List<IAnalytics> modules = Utils.GetModules();
            foreach (IAnalytics module in modules)
            {
                if (!type.Has(module.Type))
                {
                    continue;
                }

                var data = new Dictionary<string, object>
                {
                    { "category", category },
                    { "action", action },
                    { "label", label },
                    { "value", value }
                };
                module.LogEvent(label, data);
            }
        }
        
        /// <summary>
        /// Same filtering and forwarding as Utils.LogTransaction, exposed at the top level.
        /// </summary>
        public static void LogTransaction(AnalyticsTypes type, string productId, float cost, string currencyType)
        {
            List<IAnalytics> modules = Utils.GetModules();
            foreach (IAnalytics module in modules)
            {
                if (!type.Has(module.Type))
                {
                    continue;
                }

                module.LogTransaction(productId, cost, currencyType);
            }
        }
        
        /// <summary>
        /// Top-level copy of the receipt-carrying Utils.LogTransaction; receipt and signature pass
        /// through untouched.
        /// </summary>
        public static void LogTransaction(AnalyticsTypes type, string productId, float cost, string currencyType, string receipt, string signature)
        {
            List<IAnalytics> modules = Utils.GetModules();
            foreach (IAnalytics module in modules)
            {
                if (!type.Has(module.Type))
                {
                    continue;
                }

                module.LogTransaction(productId, cost, currencyType, receipt, signature);
            }
        }
    }
}
