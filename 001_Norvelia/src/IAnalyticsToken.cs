/// <summary>
/// Analytics contract that reports an event known only by one string id.
/// </summary>
public interface IAnalyticsToken : IAnalytics, IPluginInitalize
{
    void TrackEvent(string id);
}
