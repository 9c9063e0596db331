// Stand-in for the ironSource SDK's IronSourcePlacement: a placement and the reward it grants.
public class IronSourcePlacement
{
    private readonly string _rewardName;

    public IronSourcePlacement(string rewardName)
    {
        _rewardName = rewardName;
    }

    public string getRewardName()
    {
        return _rewardName;
    }
}
