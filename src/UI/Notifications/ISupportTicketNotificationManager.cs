/*
 * Exposes an observable flag for new answered support tickets and a call to check again.
 */
using Yarx.Subjects;

namespace UI.Notifications
{
    public interface ISupportTicketNotificationManager
    {
        UnityBehavior<bool> HasNewAnsweredSupportTicket { get; }
        void CheckNewTickets();
    }
}
