/*
 * Event analytics contract that reports either four fixed fields or a name with string parameters.
 */
using System.Collections.Generic;

public interface IAnalyticsEvent : IAnalytics, IPluginInitalize
{
    void TrackEvent(string subject, string SubEvent, string Label, int Agg2);
    void TrackEvent(string eventName, Dictionary<string, string> parameters);
}
