// Stand-in for the engine's UnityEngine.Networking.LogFilter (UNet): the log level of the networking classes.
namespace UnityEngine.Networking
{
    public class LogFilter
    {
        public const int Developer = 0;
        public const int SetInScripting = -1;
        public const int Debug = 1;
        public const int Info = 2;
        public const int Warn = 3;
        public const int Error = 4;
        public const int Fatal = 5;

        private static int s_CurrentLogLevel = Info;

        public static int currentLogLevel
        {
            get { return s_CurrentLogLevel; }
            set { s_CurrentLogLevel = value; }
        }

        public static bool logDev
        {
            get { return s_CurrentLogLevel <= Developer; }
        }

        public static bool logDebug
        {
            get { return s_CurrentLogLevel <= Debug; }
        }

        public static bool logInfo
        {
            get { return s_CurrentLogLevel <= Info; }
        }

        public static bool logWarn
        {
            get { return s_CurrentLogLevel <= Warn; }
        }

        public static bool logError
        {
            get { return s_CurrentLogLevel <= Error; }
        }

        public static bool logFatal
        {
            get { return s_CurrentLogLevel <= Fatal; }
        }
    }
}
