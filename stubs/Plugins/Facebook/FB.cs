// Stand-in for the Facebook SDK's FB: initializes at once and records the app events and purchases it is handed; sends nothing.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public static class FB
    {
        public class LoggedEvent
        {
            public string Name;
            public float? ValueToSum;
            public string Currency;
            public Dictionary<string, object> Parameters;
        }

        public static readonly List<LoggedEvent> LoggedEvents = new List<LoggedEvent>();
        public static readonly List<LoggedEvent> LoggedPurchases = new List<LoggedEvent>();

        public static bool IsInitialized { get; private set; }
        public static int ActivateAppCount { get; private set; }

        public static void Init(InitDelegate onInitComplete = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
                onInitComplete();
        }

        public static void ActivateApp()
        {
            ActivateAppCount++;
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            LoggedEvents.Add(new LoggedEvent { Name = logEvent, ValueToSum = valueToSum, Parameters = parameters });
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            LoggedPurchases.Add(new LoggedEvent { ValueToSum = logPurchase, Currency = currency, Parameters = parameters });
        }
    }
}
