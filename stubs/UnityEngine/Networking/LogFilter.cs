// Stand-in for the engine's UnityEngine.Networking.LogFilter (UNet): the log level of the networking classes.
namespace UnityEngine.Networking
{
    public class LogFilter
    {
        public const int Debug = 1;
        public const int Info = 2;
        public const int Warn = 3;
        public const int Error = 4;

        private static int s_CurrentLogLevel = Info;

        public static bool logDebug
        {
            get { return s_CurrentLogLevel <= Debug; }
        }

        public static bool logWarn
        {
            get { return s_CurrentLogLevel <= Warn; }
        }

        public static bool logError
        {
            get { return s_CurrentLogLevel <= Error; }
        }
    }
}
