/*
 * Popup that shows the required leadership, taken from the screen context, next to the user's
 * current leadership. It can close itself, or route to the globe and then load the hangar scene.
 */
using Assets.Scripts.Common;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.FightPrepare.Assault
{
	[UiScreen(Type = ScreenType.NotEnoughLeadershipPopup)]
	public class NotEnoughLeadershipPopup : MonoBehaviour, IInitWithContext
	{
		[SerializeField] private Text _requiredLeadership;
		[SerializeField] private Text _currentLeadership;

		public void InitWithContext(object context)
		{
			UserInfo userInfo = UserInfo.GetUserInfo();
			// The context must wrap an int holding the required leadership value.
			var requiredLeadership = Utils.GetFromContext<Utils.Wrapper<int>>(context);

			_requiredLeadership.text = requiredLeadership.Value.ToString();
			_currentLeadership.text = userInfo.Leadership.CurrentValue.ToString();
		}

		/// <summary>
		/// Sends the go-to-globe command, closes the globe screen, then asks the bottom controller
		/// to load the hangar scene, passing OpenHelicopterScreen as the callback.
		/// </summary>
		public void OpenHangar()
		{
		    CommandsStreams.Main.OnNext<ScreenType>("UIManager.EventGoToScreenWithType", ScreenType.GlobeScreen);
            UIManager.CloseScreen(ScreenType.GlobeScreen);
            CommandsStreams.Main.OnNext<BottomConroller.BaseSceneType, System.Action>("BottomConroller.LoadSceneWithCallback", BottomConroller.BaseSceneType.Hangar, OpenHelicopterScreen);
		}

		private void OpenHelicopterScreen()
		{
			UIManager.OpenScreen(ScreenType.CompanionsProfile, new object(), false);
		}

		public void CloseScreen()
		{
			UIManager.CloseScreen(ScreenType.NotEnoughLeadershipPopup);
		}
	}
}
