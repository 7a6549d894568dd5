// Stand-in for the Google Analytics v4 plug-in: its GAv4 prefab (an object with the tracker) is
// in Resources, where the project puts it, and every hit is logged and kept. Nothing is sent.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    /// <summary>
    /// Every hit, as its kind and fields.
    /// </summary>
    public static readonly List<string> Hits = new List<string>();

    [RuntimeInitializeOnLoadMethod]
    private static void RegisterPrefab()
    {
        Resources.Register("GAv4", new GameObject("GAv4", typeof(GoogleAnalyticsV4)));
    }

    public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode)
    {
        Hit("transaction", transID, affiliation, revenue, tax, shipping, currencyCode);
    }

    public void LogItem(string transID, string name, string sku, string category, double price, long quantity, string currencyCode)
    {
        Hit("item", transID, name, sku, category, price, quantity, currencyCode);
    }

    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        Hit("event", eventCategory, eventAction, eventLabel, value);
    }

    private static void Hit(string kind, params object[] fields)
    {
        var hit = kind + " " + string.Join(", ", fields);
        Hits.Add(hit);
        Debug.Log("Google Analytics: " + hit);
    }
}
