/*
 * Schedules a notification for each production slot that is still running, with the produced
 * item's title in the text.
 */
using System.Collections.Generic;
using MRGS;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;

namespace LocalNotifications.NotificationProviders
{
    public class ProductionNotificationProvider : NotificationProvider
    {
        private readonly Storage _storage;

        public ProductionNotificationProvider() : base(PushNotifications.TypeE.productionComplete)
        {
            _storage = Storage.GetStorage();
        }

        protected override void CreateAllNotifications(List<MRGSNotificationManager.MRGSLocalNotification> notifications)
        {
            UserInfo userInfo = UserInfo.GetUserInfo();
            foreach (ProductionInfo.Slot slot in userInfo.ProductionInfo.Slots)
            {
                // Slots whose end time has already passed need no reminder.
                if (slot.EndTime <= TimeManager.Get().Now)
                {
                    continue;
                }

                // Slots whose item id is missing from storage are skipped, which avoids a failed
                // lookup below.
                if (!_storage.Items.ContainsKey(slot.ItemId))
                {
                    continue;
                }

                Item item = _storage.Items[slot.ItemId];
                // Launchers, stasis grenades, grenade launchers and medic items never get a
                // production notification.
                if (item.IsLauncher() || item.IsStasisGrenade() || item.IsGrenadeLauncher() || item.IsMedicItem())
                {
                    continue;
                }

                // The item title fills the placeholder in the configured text.
                MRGSNotificationManager.MRGSLocalNotification replacement = CreateNewNotification(slot.EndTime, item.Title);
                notifications.Add(replacement);
            }
        }
    }
}
