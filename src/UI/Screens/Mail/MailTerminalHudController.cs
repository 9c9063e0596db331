using System;
using System.Linq;
using Assets.Scripts.Common;
using Common.LegacyAnimator;
using JetBrains.Annotations;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.Mail
{
    /// <summary>
    /// Toggles the "isNew" flag on the mail HUD button when any unexpired unread letter exists.
    /// </summary>
    [RequireComponent(typeof (LegacyAnimator))]
    public class MailTerminalHudController : MonoBehaviour
    {
        private LegacyAnimator _animator;
        private CompositeDisposable _subscriptions;

        private void Awake()
        {
            _animator = GetComponent<LegacyAnimator>();
        }

        private void OnEnable()
        {
            var userInfo = UserInfo.GetUserInfo();
            _subscriptions = new CompositeDisposable
            {
                userInfo.Letters.Subscribe(OnLettersChanged),
                CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed", OnScreenClosed),
                CommandsStreams.Main.Subscribe("LocalMailStorage.EventChanged", () => OnLettersChanged(ReactiveListCommand.Clear, null)),
            };
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void UpdateHud()
        {
            var userInfo = UserInfo.GetUserInfo();
            // A letter counts as unread only if it is unread and not yet expired by server time.
            Func<Letter, bool> filter = letter => letter.IsRead.CurrentValue == false && TimeManager.Get().Now < letter.DateEnd;
            var hasUnreadLetters = userInfo.Letters.Any(filter)
                                   || LocalMailStorage.GetLetters().Any(filter)
                                   || StaticLettersManager.HasUnreadLetters();
            _animator.SetBool("isNew", hasUnreadLetters);
        }

        /// <summary>
        /// Refreshes when the mail screen closes, because letters are marked read in its OnDisable.
        /// </summary>
        private void OnScreenClosed(ScreenType screenType)
        {
            if (screenType == ScreenType.MailScreen)
            {
                UpdateHud();
            }
        }

        private void OnLettersChanged(ReactiveListCommand listCommand, Letter[] letters)
        {
            UpdateHud();
        }
    }
}
