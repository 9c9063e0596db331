/*
 * Shows the player's level in a UI text. At Start it sends a user-info request that carries a
 * callback. When the callback delivers the user info, the label subscribes to its level stream and
 * rewrites the text on every value.
 */
namespace UI
{
    using System;
    using ServerSide;
    using UnityEngine;
    using UnityEngine.UI;
    using Yarx;

    public class ExperienceLabel : MonoBehaviour
    {
        [SerializeField]
        private Text _level;

        private CompositeDisposable _subscriptions;

        // MonoBehaviour

        private void Start()
        {
            CommandsStreams.Main.OnNext<Action<UserInfo>>(
                "AuthServerBehaviour.getUserInfo", this.OnGetUserInfo);
        }

        // Private

        private void OnGetUserInfo(UserInfo userInfo)
        {
            // This is created only when the user info arrives, so OnDestroy may find it still
            // null.
            this._subscriptions = new CompositeDisposable
            {
                userInfo.Level.Subscribe(this.OnLevelUpdate) 
            };
        }

        private void OnLevelUpdate(int value)
        {
            this._level.text = value.ToString();
        }

        private void OnDestroy()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref this._subscriptions);
        }
    }
}
