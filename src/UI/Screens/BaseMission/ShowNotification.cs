/*
 * Shows a notification of the configured screen type, using the text of a localized phrase looked
 * up by id.
 */
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using JetBrains.Annotations;
using UnityEngine;
using Notification = UI.Screens.FightPrepare.Coop.Notification;
using NotificationScreenType = UI.Screens.FightPrepare.Coop.Notification.NotificationScreenType;


namespace UI.Screens.BaseMission
{
    public class ShowNotification : MonoBehaviour
    {
        [SerializeField] private string _phraseId;
        [SerializeField, CanBeNull, Tooltip("Can be null")] private NotificationContextGetter _contextGetter;
        [SerializeField] private NotificationScreenType _notificationScreenScreenType = NotificationScreenType.Notification;

        public void Show()
        {
            var message = ServerData.Storage.GetStorage().GetPhrase(_phraseId);
            // Without a context getter, the phrase is shown as stored; with one, the returned
            // array fills the phrase's format arguments.
            if (_contextGetter != null)
            {
                message = Utils.F(message, _contextGetter.GetContext());
            }
            Notification.Show(message, _notificationScreenScreenType);
        }
    }
}
