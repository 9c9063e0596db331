/*
 * Each frame, shows the time left in the player's active chest event through a phrase component,
 * and does nothing while there is no such event.
 */
using Assets.Scripts.Common;
using ServerSide;
using UnityEngine;

namespace UI.Screens.Chests
{
    public class ChestTimer : MonoBehaviour
    {
        [SerializeField] private SetPhrase _setPhrase;

        private UserInfo _userInfo;

        private UserInfo UserInfo
        {
            // Fetched on first access and then cached for the component's lifetime.
            get { return _userInfo ?? (_userInfo = UserInfo.GetUserInfo()); }
        }

        private void Update()
        {
            var evInfo = UserInfo.Events.ActiveChestEvent;
            if (evInfo == null)
            {
                return;
            }

            var endTimeStr = evInfo.TimeLeft.ToDaysTimerString();
            if (_setPhrase != null)
            {
                _setPhrase.UpdatePhrase(endTimeStr);
            }
        }
    }
}
