/*
 * Gathers the notifications from every individual provider into one list and skips the providers
 * whose type the user has switched off in notification settings. The array order fixed in the
 * constructor is the order in which notifications appear in the result.
 */
using System.Collections.Generic;
using MRGS;
using ServerData;
using ServerSide;
using UnityEngine;

namespace LocalNotifications.NotificationProviders
{
    public class LocalNotificationsProvider : INotificationsProvider
    {
        private readonly NotificationProvider[] _providers;

        public LocalNotificationsProvider()
        {
            // The four return-letter providers share one class and differ only in their type. Each
            // has its own settings entry and its own delay.
            _providers = new NotificationProvider[]
                {
                    new ProductionNotificationProvider(),
                    new TechnologyNotificationProvider(),
                    new TerrorsUpdateNotificationProvider(),
                    new DroneReturnNotificationProvider(),
                    new FullReactorNotificationProvider(),
                    new ReturnNotificationProvider(PushNotifications.TypeE.returnLetter),
                    new ReturnNotificationProvider(PushNotifications.TypeE.returnLetter3),
                    new ReturnNotificationProvider(PushNotifications.TypeE.returnLetter7),
                    new ReturnNotificationProvider(PushNotifications.TypeE.returnLetter28),
                };
        }

        public List<MRGSNotificationManager.MRGSLocalNotification> GetNotifications()
        {
            UserInfo userInfo = UserInfo.GetUserInfo();
            var notifications = new List<MRGSNotificationManager.MRGSLocalNotification>();
            foreach (NotificationProvider provider in _providers)
            {
                Yarx.Subjects.UnityBehavior<bool> isPushEnabled =
                    userInfo.UserNotificationSettings.IsPushNotificationEnabled(provider.Type);

                if (!isPushEnabled.CurrentValue)
                {
                    Debug.Log("Discarded by settings. - " + provider.Type);
                    continue;
                }
                
                // Each provider hands back its own reused list, which it clears on the next call.
                // The elements are copied here instead of keeping a reference to that list.
                notifications.AddRange(provider.GetNotifications());
            }
            return notifications;
        }
    }
}
