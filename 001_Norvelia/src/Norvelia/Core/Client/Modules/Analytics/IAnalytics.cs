/*
 * Declares what an analytics module provides to callers: its service type, event logging with a
 * data map or a position, purchase logging with or without receipt and signature, and user
 * details.
 */
using System.Collections.Generic;
using UnityEngine;
using static Norvelia.Analytics;

namespace Norvelia.Core.Client.Modules.Analytics
{
    /// <summary>
    /// An analytics module: events, transactions and user info sent to one service.
    /// </summary>
    public interface IAnalytics
    {
        AnalyticsTypes Type { get; }

        void LogEvent(string eventLabel, Dictionary<string, object> eventData);

        void LogEvent(string eventLabel, Vector3 eventPosition);

        void LogTransaction(string productId, float cost, string currencyType);

        void LogTransaction(string productId, float cost, string currencyType, string receipt, string signature);

        /// <summary>
        /// When left out, gender defaults to Gender.Unknown and birthYear to 0.
        /// </summary>
        void SetUserInfo(string userId, Gender gender = Gender.Unknown, int birthYear = 0);
    }
}
