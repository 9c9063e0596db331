// Stand-in for the MRGS SDK's support dialog: records what it is asked to show; there are never new tickets.
using System.Collections.Generic;

namespace MRGS
{
    public class MRGSObdeLorSupport
    {
        public interface IMRGSObdeLorSupportDelegate
        {
            void onObdeLorSupportDialogClosed();
            void onObdeLorSupportError(string error);
            void onObdeLorSupportNewTickets();
            void onObdeLorSupportTicketsError(string error);
        }

        private static MRGSObdeLorSupport _instance;

        public static MRGSObdeLorSupport getInstance()
        {
            return _instance ?? (_instance = new MRGSObdeLorSupport());
        }

        public IMRGSObdeLorSupportDelegate Delegate { get; set; }
        public string Secret { get; set; }

        public readonly List<KeyValuePair<string, string>> Shown = new List<KeyValuePair<string, string>>();
        public int TicketChecks { get; private set; }

        public void show()
        {
            show(null, null);
        }

        public void show(string category, string appId)
        {
            Shown.Add(new KeyValuePair<string, string>(category, appId));
        }

        public void checkTickets()
        {
            TicketChecks++;
        }
    }
}
