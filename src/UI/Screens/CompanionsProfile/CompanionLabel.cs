/*
 * Hides its own GameObject while the user has no companions and shows it when there is at least
 * one. User info comes from the auth server behaviour through a callback. The subscription to the
 * companion list then lives until the object is destroyed.
 */
using System;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using Utils = Assets.Scripts.Common.Utils;

namespace UI.Screens.CompanionsProfile
{
    public class CompanionLabel : MonoBehaviour
    {
        private CompositeDisposable _subscriptions;
        private UserInfo _userInfo;

        private void Start()
        {
            // Requests the user info by sending a callback; the list subscription is made only
            // when that callback runs.
            CommandsStreams.Main.OnNext<Action<UserInfo>>("AuthServerBehaviour.getUserInfo", this.OnGetUserInfo);
        }

        private void OnDestroy()
        {
            // Disposal is tied to destruction rather than disabling, because this object
            // deactivates itself and must still hear list changes to turn back on.
            Utils.DisposeAndSetNull(ref this._subscriptions);
        }

        private void OnGetUserInfo(UserInfo userInfo)
        {
            this._userInfo = userInfo;
            this._subscriptions = new CompositeDisposable
            {
                userInfo.Companions.Subscribe(this.OnCompanionsUpdated)
            };
        }

        /// <summary>
        /// The list handed to the handler is ignored; the count is read from the user's companion
        /// list instead.
        /// </summary>
        private void OnCompanionsUpdated(ReactiveListCommand command, CompanionInfo[] companions)
        {
            this.gameObject.SetActive(_userInfo.Companions.Count > 0);
        }
    }
}
