// Stand-in for the HockeyApp SDK's Android component: holds its settings.
namespace HockeyApp
{
    public class HockeyAppAndroid : HockeyAppReporter
    {
        public AuthenticatorType authenticatorType;
        public bool autoUploadCrashes;
        public bool exceptionLogging = true;
        public bool userMetrics = true;
        public bool updateAlert = true;
        public string serverURL;
    }
}
