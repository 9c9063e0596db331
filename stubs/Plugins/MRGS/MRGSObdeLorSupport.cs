// Stand-in for the MRGS SDK's support dialog: shows nothing; there are never new tickets.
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

        /// <summary>
        /// Empty here: no support dialog opens, unlike the SDK's show.
        /// </summary>
        public void show()
        {
        }

        public void show(string category, string appId)
        {
        }

        public void checkTickets()
        {
        }
    }
}
