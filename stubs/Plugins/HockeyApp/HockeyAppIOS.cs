// Stand-in for the HockeyApp SDK's iOS component.
namespace HockeyApp
{
    public class HockeyAppIOS : HockeyAppReporter
    {
    }
}
