// Stand-in for the Adjust SDK: it starts with any app token, and the events it is sent are logged
// and kept. Nothing is sent.
using System;
using System.Collections.Generic;

namespace com.adjust.sdk
{
    public enum AdjustEnvironment
    {
        Sandbox, Production
    }

    public class AdjustConfig
    {
        public AdjustConfig(string appToken, AdjustEnvironment environment)
        {
            this.appToken = appToken;
            this.environment = environment;
        }

        public string appToken { get; }

        public AdjustEnvironment environment { get; }
    }

    public class AdjustEvent
    {
        public AdjustEvent(string eventToken)
        {
            this.eventToken = eventToken;
        }

        public string eventToken { get; }

        public string transactionId { get; private set; }

        public double? revenue { get; private set; }

        public string currency { get; private set; }

        public void setTransactionId(string transactionId)
        {
            this.transactionId = transactionId;
        }

        public void setRevenue(double amount, string currency)
        {
            this.revenue = amount;
            this.currency = currency;
        }
    }

    public static class Adjust
    {
        /// <summary>
        /// Every event tracked since the SDK started.
        /// </summary>
        public static readonly List<AdjustEvent> Tracked = new List<AdjustEvent>();

        public static AdjustConfig Config { get; private set; }

        public static void start(AdjustConfig config)
        {
            Config = config;
            Console.WriteLine("Adjust: started in " + config.environment);
        }

        /// <summary>
        /// Any event token is kept here whatever its form, where the real SDK turns a malformed one
        /// away; before start the event is printed and dropped, not added to Tracked.
        /// </summary>
        public static void trackEvent(AdjustEvent adjustEvent)
        {
            if (Config == null)
            {
                Console.WriteLine("Adjust: not started, event " + adjustEvent.eventToken + " dropped");
                return;
            }
            Tracked.Add(adjustEvent);
            Console.WriteLine("Adjust: event " + adjustEvent.eventToken);
        }
    }
}
