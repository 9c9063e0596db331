/*
 * Notification dependency that always reports itself active but never asks for a camera priority;
 * its subscribe, refresh and dispose steps do nothing.
 */
using System;

namespace UI.Notifications
{
    public class PolygonNotificationDependency : INotificationDependency, IDisposable
    {
        public PolygonNotificationDependency()
        {
        }

        public void SubscribeForRelatedItems()
        {
        }

        public bool IsActive()
        {
            // Constant true, independent of any state, since nothing is subscribed or computed.
            return true;
        }

        public FeaturesNotificationsController.PriorityEntry GetCameraPriorityItem()
        {
            return FeaturesNotificationsController.PriorityEntry.None;
        }

        public void Refresh()
        {
        }

        public void Dispose()
        {
        }
    }
}
