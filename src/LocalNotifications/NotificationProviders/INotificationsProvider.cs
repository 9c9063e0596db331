/*
 * Declares a provider that returns a List of MRGSLocalNotification objects.
 */
using System.Collections.Generic;
using static MRGS.MRGSNotificationManager;

namespace LocalNotifications.NotificationProviders
{
    public interface INotificationsProvider
    {
        List<MRGSLocalNotification> GetNotifications();
    }
}
