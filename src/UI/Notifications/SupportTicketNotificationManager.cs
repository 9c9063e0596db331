/*
 * Exposes a reactive flag that marks new answered support tickets. The constructor registers this
 * object as the support singleton's delegate. CheckNewTickets asks the support service to check;
 * the new-tickets callback sets the flag to true, and closing the support dialog clears it.
 * Ticket-check errors are logged, while general support errors are ignored.
 */
using JetBrains.Annotations;
using MRGS;
using Yarx.Subjects;
using IDisposable = System.IDisposable;

namespace UI.Notifications
{
    /// <summary>
    /// Proxy usage for make public auto-implemented interfaces(IMRGSObdeLorSupportDelegate)
    /// </summary>
    public class SupportTicketNotificationManager : MRGSObdeLorSupport.IMRGSObdeLorSupportDelegate,
        ISupportTicketNotificationManager
    {
        private readonly MRGSObdeLorSupport _mrgsObdeLorSupport;
        /// <summary>
        /// Starts false, so subscribers see no new tickets until the support callback reports some.
        /// </summary>
        private readonly UnityBehavior<bool> _hasNewAnsweredSupportTicket = new UnityBehavior<bool>(false);

        private IDisposable _subscription;

        public UnityBehavior<bool> HasNewAnsweredSupportTicket => _hasNewAnsweredSupportTicket;

        public SupportTicketNotificationManager()
        {
            _mrgsObdeLorSupport = MRGSObdeLorSupport.getInstance();
            // Assigning the delegate routes every support callback (dialog closed, errors, new
            // tickets) to this instance.
            _mrgsObdeLorSupport.Delegate = this;
            _mrgsObdeLorSupport.Secret = "<SUPPORT_SECRET>";
        }

        public void CheckNewTickets()
        {
            _mrgsObdeLorSupport.checkTickets();
        }

        public void onObdeLorSupportDialogClosed()
        {
            // Publishes false only when the flag is currently true, so subscribers never receive a
            // repeated false.
            if (_hasNewAnsweredSupportTicket.CurrentValue)
            {
                _hasNewAnsweredSupportTicket.OnNext(false);
            }
        }

        public void onObdeLorSupportError([UsedImplicitly] string error)
        {
        }

        public void onObdeLorSupportNewTickets()
        {
            // Publishes true even when the flag is already true, so each report reaches
            // subscribers again.
            _hasNewAnsweredSupportTicket.OnNext(true);
        }

        public void onObdeLorSupportTicketsError(string error)
        {
            UnityEngine.Debug.LogError(error);
        }
    }
}
