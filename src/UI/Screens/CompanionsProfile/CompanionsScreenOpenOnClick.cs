/*
 * Opens the companions profile screen on click, but only when the user has at least one companion.
 * While that screen is open, it watches for a change in the user's leadership. When the screen
 * closes with a different leadership value, it opens a popup that shows the LEADERSHIP skill, the
 * gain and a hint key. The screen open/close subscriptions are made in Awake and kept until
 * destruction.
 */
using System;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.TechnologiesList;
using Yarx;
using Yarx.Subjects;
using Object = UnityEngine.Object;

namespace UI.Screens.CompanionsProfile
{
	public class CompanionsScreenOpenOnClick : OpenScreenOnClick
	{
		private IDisposable _subscriptions;
		private UnityBehavior<int> _leadership;
		private int _initialLeadershipValue;

		private void Awake()
		{
			this._subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenOpened", this.OnScreenOpened),
				CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed", this.OnScreenClosed)
			};
		}

		private void OnDestroy()
		{
			Assets.Scripts.Common.Utils.DisposeAndSetNull(ref this._subscriptions);
		}

		protected override void PerformClickAction()
		{
			UserInfo userInfo = UserInfo.GetUserInfo();
			if (userInfo != null && userInfo.Companions.Count > 0)
			{
				OpenScreen();
			}
		}

		private void OnScreenOpened(ScreenType screenType)
		{
			// Keeps a reference to the leadership value and records its value at opening so it can
			// be compared on close.
			if (screenType == ScreenType.CompanionsProfile)
			{
				this._leadership = UserInfo.GetUserInfo().Leadership;
				this._initialLeadershipValue = this._leadership.CurrentValue;
			}
		}

		private void OnScreenClosed(ScreenType screenType)
		{
			if (screenType == ScreenType.CompanionsProfile)
			{
				int leadershipAfterUpgrade = this._leadership.CurrentValue;

				// Leadership 10 at opening and 14 at closing opens the popup with a gain of 4; an
				// unchanged value opens nothing.
				if (leadershipAfterUpgrade != _initialLeadershipValue)
				{
					Skill skill = Storage.GetStorage().GetSkill("LEADERSHIP");
					string hintTextKey = "NewBonus_LeadHint";
					UIManager.OpenScreen(
						ScreenType.WeaponExperiencePopup,
						Assets.Scripts.Common.Utils.WrapToContext(skill, leadershipAfterUpgrade - _initialLeadershipValue, hintTextKey),
						false);
				}
			}
		}
	}
}
