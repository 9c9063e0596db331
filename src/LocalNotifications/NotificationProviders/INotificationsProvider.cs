using System.Collections.Generic;
using MRGS.MRGSNotificationManager;

namespace LocalNotifications.NotificationProviders
{
    public interface INotificationsProvider
    {
        /// <summary>
        /// Each provider supplies its own list of local notifications.
        /// </summary>
        List<MRGSLocalNotification> GetNotifications();
    }
}
