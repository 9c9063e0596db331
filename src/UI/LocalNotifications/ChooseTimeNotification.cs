/*
 * Screen for choosing the notification time window with two hour scrolls. The left scroll edits
 * DisableToHour and the right one edits DisableFromHour of the user's notification settings. It
 * loads the saved hours one frame after being enabled and flags equal hours on the animator every
 * frame. On save it writes both hours back and asks UIManager to go back.
 */
namespace UI.LocalNotifications
{
    using System.Collections;

    using global::LocalNotifications.UserData;

    using JetBrains.Annotations;

    using ServerSide;

    using UI.Screens;

    using UnityEngine;

    using Yarx;
    using Yarx.Subjects;

    [UiScreen(Type = ScreenType.NotificationTimeSettings)]
    public class ChooseTimeNotification : MonoBehaviour
    {
        /* Variables */
        [SerializeField]
        private TimeScroll _leftScroll;

        [SerializeField]
        private TimeScroll _rightScroll;

        [SerializeField]
        private Animator _animator;

        /* Unity API */
        private void OnEnable()
        {
            this.StartCoroutine(this.SetHoursWithDelay());
        }

        private IEnumerator SetHoursWithDelay()
        {
            // Waiting a frame lets each scroll's Start run Initialize first, since SetHour reads
            // the scroll's used items.
            yield return null;
            UserNotificationSettings notificationSettings = UserInfo.GetUserInfo().UserNotificationSettings;
            this._leftScroll.SetHour(notificationSettings.DisableToHour);
            this._rightScroll.SetHour(notificationSettings.DisableFromHour);
        }

        private void Update()
        {
            // CenterItem stays null until a scroll has laid out at least one item.
            if (this._leftScroll.CenterItem == null || this._rightScroll.CenterItem == null)
            {
                return;
            }

            // Equal hours on both scrolls count as an undefined range, which is shown through the
            // animator's isOff flag.
            bool isUndefinedState = this._leftScroll.CenterItem.Hour == this._rightScroll.CenterItem.Hour;
            this._animator.SetBool("isOff", isUndefinedState);
        }

        [UsedImplicitly]
        public void OnSaveClick()
        {
            if (this._leftScroll.CenterItem == null || this._rightScroll.CenterItem == null)
            {
                return;
            }

            UserNotificationSettings settings = UserInfo.GetUserInfo().UserNotificationSettings;
            settings.DisableFromHour = this._rightScroll.CenterItem.Hour;
            settings.DisableToHour = this._leftScroll.CenterItem.Hour;

            CommandsStreams.Main.OnNext("UIManager.back");
        }
    }   
}
