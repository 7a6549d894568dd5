/*
 * Unity Analytics implementation of IAnalytics and IModule, where each call forwards to
 * UnityEngine.Analytics.Analytics. That class is fully qualified with global:: because inside this
 * namespace a bare Analytics resolves to the namespace itself. OnLoad loads the shared
 * Settings/Analytics asset.
 */
using System.Collections.Generic;
using UnityEngine;

using static Norvelia.Analytics;
using Norvelia.Core.Client.Modules;
using Norvelia.Core.Client.Modules.Analytics;

namespace Norvelia.Core.Client.Modules.Analytics
{

    public class UnityAnalytics : IAnalytics, IModule
    {
        [HideInInspector]
        public AnalyticsSettings cachedSettings;

        #region IAnalytics

        AnalyticsTypes IAnalytics.Type { get { return AnalyticsTypes.Unity; } }

        public void LogEvent(string eventLabel, Dictionary<string, object> eventData)
        {
            // Removes label from the caller's own dictionary before sending, so the key is gone
            // for the caller after the call as well. The other entries go to CustomEvent
            // unchanged.
            if (eventData.ContainsKey("label"))
            {
                eventData.Remove("label");
            }
            global::UnityEngine.Analytics.Analytics.CustomEvent(eventLabel, eventData);
        }

        public void LogEvent(string eventLabel, Vector3 eventPosition)
        {
            global::UnityEngine.Analytics.Analytics.CustomEvent(eventLabel, eventPosition);
        }

        public void LogTransaction(string productId, float cost, string currencyType)
        {
            LogTransaction(productId, cost, currencyType, null, null);
        }

        public void LogTransaction(string productId, float cost, string currencyType, string receipt, string signature)
        {
            // cost is converted from float to decimal for the Unity call. The three-argument
            // overload reaches this one with a null receipt and signature.
            global::UnityEngine.Analytics.Analytics.Transaction(productId, (decimal)cost, currencyType, receipt, signature);
        }

        public void SetUserInfo(string userId, Gender gender = Gender.Unknown, int birthYear = 0)
        {
            global::UnityEngine.Analytics.Analytics.SetUserId(userId);
            // The module's own Gender is mapped to Unity's Gender. Male and Female map directly,
            // and every other value, Unknown included, sets Unity's Unknown, so a gender is sent
            // on every call.
            switch (gender)
            {
                case Gender.Male:
                    global::UnityEngine.Analytics.Analytics.SetUserGender(global::UnityEngine.Analytics.Gender.Male);
                break;
                case Gender.Female:
                    global::UnityEngine.Analytics.Analytics.SetUserGender(global::UnityEngine.Analytics.Gender.Female);
                break;
                default:
                    global::UnityEngine.Analytics.Analytics.SetUserGender(global::UnityEngine.Analytics.Gender.Unknown);
                break;
            }
            // A birthYear of 0, the default, or a negative year is not sent. For example,
            // SetUserInfo("u", Gender.Male) sets only the id and the gender.
            if (birthYear > 0)
            {
                global::UnityEngine.Analytics.Analytics.SetUserBirthYear(birthYear);
            }
        }

        #endregion // IAnalytics

        #region IModule

        public void OnLoad()
        {
            // Resources.Load gives null if the asset is missing, and reading DebugMode on the next
            // line then throws.
            cachedSettings = (AnalyticsSettings)Resources.Load(string.Format("{0}Analytics", "Settings/"), typeof(AnalyticsSettings));
            var debugMode = cachedSettings.DebugMode;
        }

        public void OnUnload() { }

        #endregion // IModule
    }
}
