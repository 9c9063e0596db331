/*
 * Popup that counts down to the user's contraband finish time, which is read once each time the
 * screen is opened. It redraws the localized timer text every frame and closes its own screen type
 * when the time runs out.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using Assets.Scripts.ServerSide.Commands;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using Tools;
using UnityEngine;
using UnityEngine.UI;


namespace UI.Screens.MissionRewards
{
	[UiScreen(Type = ScreenType.ContrabandInformation)]
	public class ContrabandInformation : MonoBehaviour, IInitWithContext
	{
		[SerializeField] private Text _text;

		private Storage _storage;
		private UserInfo _userInfo;
		private DateTime _contrabandFinishTime;

		public void InitWithContext(object context)
		{
			// Storage and user info are fetched on the first open only and reused on later opens.
			_storage = _storage ?? (_storage = Storage.GetStorage());
			_userInfo = _userInfo ?? (_userInfo = UserInfo.GetUserInfo());
			_contrabandFinishTime = _userInfo.GetContrabandFinishTime();
		}

		private void Update()
		{
			TimeSpan t = _contrabandFinishTime - TimeManager.Get().Now;

			// At or past the finish time the screen closes instead of showing a zero or negative
			// span.
			if (t.TotalSeconds > 0)
			{
				_text.text = Utils.F(GeneratorUtils.GetPhrase(_storage, "ContabandReward_Timer"), Utils.ToAdaptiveString(t, false));
			}
			else
			{
				UIManager.CloseScreen(ScreenType.ContrabandInformation);
			}
		}
	}
}
