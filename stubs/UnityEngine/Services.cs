// Stand-in for the services Unity fronts (Social / Game Center, Unity Analytics): they log what
// they are sent and answer as a signed-in local player and a recorded event.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }

        string id { get; }

        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public static ILocalUser localUser { get; } = new LocalUser();

        /// <summary>
        /// The local player of this machine; signing in always succeeds.
        /// </summary>
        private class LocalUser : ILocalUser
        {
            public bool authenticated { get; private set; }

            public string id => "G:" + SystemInfo.deviceUniqueIdentifier.Substring(0, 16);

            public void Authenticate(Action<bool> callback)
            {
                this.authenticated = true;
                Debug.Log("Social: signed in as " + this.id);
                callback?.Invoke(true);
            }
        }
    }
}

namespace UnityEngine.Analytics
{
    public enum Gender
    {
        Male, Female, Unknown
    }

    public enum AnalyticsResult
    {
        Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform
    }

    public static class Analytics
    {
        /// <summary>
        /// Every event recorded, by name with its data.
        /// </summary>
        public static readonly List<KeyValuePair<string, object>> Recorded = new List<KeyValuePair<string, object>>();

        /// <summary>
        /// Every call here answers Ok and keeps the event in Recorded; Unity Analytics can instead
        /// answer results such as NotInitialized or TooManyRequests.
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            return Record(customEventName, eventData == null ? null : new Dictionary<string, object>(eventData));
        }

        public static AnalyticsResult CustomEvent(string customEventName, Vector3 position)
        {
            return Record(customEventName, position);
        }

        /// <summary>
        /// receiptPurchaseData and signature are ignored and only product, amount and currency are
        /// recorded, unlike Unity Analytics, which sends the receipt with the transaction.
        /// </summary>
        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            return Record("transaction", string.Format("{0} {1} {2}", productId, amount, currency));
        }

        public static AnalyticsResult SetUserId(string userId)
        {
            return Record("userId", userId);
        }

        public static AnalyticsResult SetUserGender(Gender gender)
        {
            return Record("userGender", gender);
        }

        public static AnalyticsResult SetUserBirthYear(int birthYear)
        {
            return Record("userBirthYear", birthYear);
        }

        private static AnalyticsResult Record(string name, object data)
        {
            lock (Recorded)
            {
                Recorded.Add(new KeyValuePair<string, object>(name, data));
            }
            Debug.Log("Analytics: " + name + " " + Newtonsoft.Json.JsonConvert.SerializeObject(data));
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable, NonConsumable, Subscription
    }

    /// <summary>
    /// A product the store sold; no store is attached, so only a caller fills one in.
    /// </summary>
    public class Product
    {
        public ProductDefinition definition { get; set; } = new ProductDefinition();

        public ProductMetadata metadata { get; set; } = new ProductMetadata();

        public string transactionID { get; set; }
    }

    public class ProductDefinition
    {
        public string id { get; set; }

        public string storeSpecificId { get; set; }
    }

    public class ProductMetadata
    {
        public decimal localizedPrice { get; set; }

        public string isoCurrencyCode { get; set; }
    }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed, Skipped, Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    /// <summary>
    /// Unity Ads: an ad is always ready, and each one shown is watched to the end.
    /// </summary>
    public static class Advertisement
    {
        public static bool isSupported => true;

        public static bool IsReady(string placementId = null)
        {
            return true;
        }

        public static void Show(string placementId = null, ShowOptions showOptions = null)
        {
            Debug.Log("Advertisement: showed an ad in " + (placementId ?? "the default placement"));
            // The callback runs at once inside Show with no ad displayed, whereas Unity Ads calls
            // it only after the ad closes.
            showOptions?.resultCallback?.Invoke(ShowResult.Finished);
        }
    }
}
