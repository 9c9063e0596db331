// Stand-in for the ironSource SDK's IronSource agent: no rewarded video is ever ready; records what it is asked.
public class IronSource
{
    private static IronSource _agent;

    public static IronSource Agent
    {
        get { return _agent ?? (_agent = new IronSource()); }
    }

    public string AppKey { get; private set; }
    public bool IsPaused { get; private set; }
    public int ShowRequests { get; private set; }

    public void init(string appKey)
    {
        AppKey = appKey;
    }

    public void onApplicationPause(bool isPaused)
    {
        IsPaused = isPaused;
    }

    public bool isRewardedVideoAvailable()
    {
        return false;
    }

    public void showRewardedVideo()
    {
        ShowRequests++;
        IronSourceEvents.RaiseRewardedVideoAdShowFailed(new IronSourceError(509, "No ads to show"));
    }
}
