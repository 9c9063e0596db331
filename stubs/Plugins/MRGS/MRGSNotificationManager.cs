// Stand-in for the MRGS SDK's MRGSNotificationManager: keeps the scheduled local notifications; shows none.
using System.Collections.Generic;

namespace MRGS
{
    public class MRGSNotificationManager
    {
        public interface IMRGSNotificationDelegate
        {
            void onReceiveNotification(MRGSLocalNotification notification);
            void onClickNotification(MRGSLocalNotification notification);
        }

        public class MRGSLocalNotification
        {
            public int Id { get; set; }
            public int GroupId { get; set; }
            public string GroupTitel { get; set; }
            public long UnixTime { get; set; }
            public string Icon { get; set; }
            public string LargeIcon { get; set; }
            public string Title { get; set; }
            public string Text { get; set; }
            public string Sound { get; set; }
            public string CustomView { get; set; }

            public void setCustomViewImage(string viewId, string image)
            {
            }

            public void setCustomViewText(string viewId, string text)
            {
            }

            public void setCustomViewGroupCounter(string viewId)
            {
            }
        }

        private static MRGSNotificationManager _instance;
        private readonly List<MRGSLocalNotification> _localNotifications = new List<MRGSLocalNotification>();

        public static MRGSNotificationManager getInstance()
        {
            return _instance ?? (_instance = new MRGSNotificationManager());
        }

        /// <summary>
        /// Set but never called in this stub, so no receive or click callback arrives, unlike the
        /// SDK, which reports received and clicked notifications to it.
        /// </summary>
        public IMRGSNotificationDelegate Delegate { get; set; }

        public void addLocalNotification(MRGSLocalNotification notification)
        {
            _localNotifications.RemoveAll(item => item.Id == notification.Id);
            _localNotifications.Add(notification);
        }

        public List<MRGSLocalNotification> getLocalNotifications()
        {
            return new List<MRGSLocalNotification>(_localNotifications);
        }

        public void removeLocalNotification(int id)
        {
            _localNotifications.RemoveAll(item => item.Id == id);
        }
    }
}
