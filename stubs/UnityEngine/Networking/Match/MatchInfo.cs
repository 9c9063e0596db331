// Stand-in for the engine's UnityEngine.Networking.Match.MatchInfo (UNet matchmaker): nothing is matched; callers pass null.
namespace UnityEngine.Networking.Match
{
    public class MatchInfo
    {
    }
}
