/*
 * Calls a supplied callback whenever weapon-upgrade state may have changed. That covers any change
 * in the user's weapon collection, a money update, and the closing of the weapon upgrade or
 * upgrade-select screen. Disposing drops all three subscriptions and the callback, so events
 * arriving afterwards do nothing.
 */
using System;
using Assets.Scripts.Common;
using ServerSide;
using Yarx;
using Yarx.Subjects;

namespace UI
{
    public sealed class WeaponStateNotificator : IDisposable
    {
        private Action _onUpdate;

        private CompositeDisposable _subscriptions;

        public WeaponStateNotificator(Action onUpdate)
        {
            _onUpdate = onUpdate;

            var userInfo = UserInfo.GetUserInfo();
            _subscriptions = new CompositeDisposable
            {
                userInfo.AllWeapons.Subscribe((_, __) => FireOnUpdate()),
                CommandsStreams.Main.Subscribe("UserInfo.MoneyUpdated", FireOnUpdate),
                CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed", OnScreenClosed)
            };
        }

        private void OnScreenClosed(ScreenType screenType)
        {
            // Only these two screens lead to an update, and closing any other screen is ignored.
            if (screenType == ScreenType.WeaponUpgrade ||
                screenType == ScreenType.WeaponUpgradeSelect)
            {
                FireOnUpdate();
            }
        }

        private void FireOnUpdate()
        {
            // The callback is null if none was supplied or after Dispose, and in either case
            // events are ignored.
            if (_onUpdate != null)
            {
                _onUpdate();
            }
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            _onUpdate = null;
        }
    }
}
