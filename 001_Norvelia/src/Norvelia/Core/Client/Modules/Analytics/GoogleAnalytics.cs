/*
 * Google implementation of IAnalytics and IModule. OnLoad loads the shared Settings/Analytics
 * asset. LogEvent walks the event dictionary, reading the category, action and label entries as
 * strings and value as an int. The three-argument LogTransaction forwards with a null receipt and
 * signature.
 */
using System.Collections.Generic;
using UnityEngine;

using static Norvelia.Analytics;
using Norvelia.Core.Client.Modules;
using Norvelia.Core.Client.Modules.Analytics;

namespace Norvelia.Core.Client.Modules.Analytics
{
    public class GoogleAnalytics : IAnalytics, IModule
    {
        [HideInInspector]
        public AnalyticsSettings cachedSettings;

        #region IAnalytics

        AnalyticsTypes IAnalytics.Type { get { return AnalyticsTypes.Google; } }

        public void LogEvent(string eventLabel, Dictionary<string, object> eventData)
        {
            foreach (KeyValuePair<string, object> entry in eventData)
            {
                // Keys other than these four are passed over. The casts are strict: a non-string
                // under category, action or label throws InvalidCastException, and value must be a
                // boxed int, so a long or float there throws too. A null eventData throws in the
                // foreach.
                switch(entry.Key)
                {
                case "category":
                    var category = (string)entry.Value;
                    break;
                case "action":
                    var action = (string)entry.Value;
                    break;
                case "label":
                    var label = (string)entry.Value;
                    break;
                case "value":
                    var value = (int)entry.Value;
                    break;
                }
            }
        }

        public void LogEvent(string eventLabel, Vector3 eventPosition)
        {
        }

        public void LogTransaction(string productId, float cost, string currencyType)
        {
            LogTransaction(productId, cost, currencyType, null, null);
        }

        public void LogTransaction(string productId, float cost, string currencyType, string receipt, string signature)
        {
        }

        public void SetUserInfo(string userId, Gender gender, int birthYear)
        {
        }

        #endregion // IAnalytics

        #region IModule

        public void OnLoad()
        {
            // A missing asset gives null here, and reading DebugMode on the next line then throws.
            cachedSettings = (AnalyticsSettings)Resources.Load(string.Format("{0}Analytics", "Settings/"), typeof(AnalyticsSettings));
            var debugMode = cachedSettings.DebugMode;
        }

        public void OnUnload() { }

        #endregion // IModule
    }
}
