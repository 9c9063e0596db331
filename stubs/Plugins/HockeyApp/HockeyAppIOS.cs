// Stand-in for the HockeyApp SDK's iOS component: records crash reports.
namespace HockeyApp
{
    public class HockeyAppIOS : HockeyAppReporter
    {
    }
}
