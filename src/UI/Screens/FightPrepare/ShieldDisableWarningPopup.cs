/*
 * Popup that counts down to the end of the user's shield every frame. The red button runs the
 * action passed in the context and closes the popup. The green button sends the UI back command,
 * and it is also triggered automatically once the shield time has run out.
 */
using System;
using Assets.Scripts.Common;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.FightPrepare
{
    [UiScreen(Type = ScreenType.ShieldDisableWarningPopup)]
    public class ShieldDisableWarningPopup : MonoBehaviour, IInitWithContext
    {
        [SerializeField] private Text _timeToShieldEnd;
        
        private UserInfo _userInfo;
        private Action _action;

        private void Awake()
        {
            _userInfo = UserInfo.GetUserInfo();
        }

        public void InitWithContext(object context)
        {
            _action = context.GetFromContext<Action>();
        }

        private void Update()
        {
            // The shield end is stored as Unix time and is converted before subtracting the
            // current time.
            var shieldTimeLeft = _userInfo.ShieldEndTime.CurrentValue.CreateFromUnixTime() - TimeManager.Get().Now;
            // Exactly zero time left still counts as running, so the text shows zero before the
            // popup backs out.
            if (shieldTimeLeft.TotalMilliseconds >= 0)
            {
                _timeToShieldEnd.text = shieldTimeLeft.ToAdaptiveString(true);
            }
            else
            {
                // Once the shield has ended, the popup behaves as if the green button had been
                // pressed.
                OnGreenButtonClick();
            }
        }

        public void OnRedButtonClick()
        {
            _action.SafeInvoke();
            UIManager.CloseScreen(ScreenType.ShieldDisableWarningPopup);
        }

        public void OnGreenButtonClick()
        {
            CommandsStreams.Main.OnNext("UIManager.back");
        }
    }
}
