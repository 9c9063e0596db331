// Stand-in for the ironSource SDK's IronSource agent: no rewarded video is ever ready.
public class IronSource
{
    private static IronSource _agent;

    public static IronSource Agent
    {
        get { return _agent ?? (_agent = new IronSource()); }
    }

    public void init(string appKey)
    {
    }

    public void onApplicationPause(bool isPaused)
    {
    }

    public bool isRewardedVideoAvailable()
    {
        return false;
    }

    public void showRewardedVideo()
    {
    }
}
