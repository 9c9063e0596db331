/*
 * Reward item that shows the time left until the user's contraband finish time and opens the
 * contraband information popup when clicked.
 */
using System;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using UnityEngine.UI;

using Utils = Assets.Scripts.Common.Utils;


namespace UI.Screens.MissionRewards
{
	public class ContrabandRewardItem : MonoBehaviour
	{
		[SerializeField] private Text _timer;

		private UserInfo _userInfo;

		void Update()
		{
			_userInfo = _userInfo ?? (_userInfo = UserInfo.GetUserInfo());
			// Unlike the popup, the finish time is read again every frame, so a changed value
			// shows up at once.
			TimeSpan t = _userInfo.GetContrabandFinishTime() - TimeManager.Get().Now;
			_timer.text = Utils.ToAdaptiveString(t, false);
		}

		public void OnClick()
		{
			UIManager.OpenScreen(ScreenType.ContrabandInformation, Utils.WrapToContext(false));
		}
	}
}
