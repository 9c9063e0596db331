/*
 * A disposable notification source: it subscribes to related items, reports whether it is active,
 * refreshes, and gives a camera priority entry.
 */
using System;
using static UI.Notifications.FeaturesNotificationsController;

namespace UI.Notifications
{
    public interface INotificationDependency : IDisposable
    {
        void SubscribeForRelatedItems();
        bool IsActive();
        PriorityEntry GetCameraPriorityItem();
        void Refresh();
    }
}
