/*
 * A popup that sends the player to a technology. Show finds the user's record for the technology
 * and opens the popup only if TechnologiesScreen allows listing it; otherwise it shows a
 * notification instead. InitWithContext stores the technology and user record from the context and
 * sets the title. OnOkClick hides the globe if it is open, goes to the base screen and opens the
 * lab scene, then either takes the technology when it is ready to receive or opens its info
 * screen. Cancel goes back.
 */
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using UI.Screens.FightPrepare.Coop;
using UI.Screens.TechnologiesList;
using UnityEngine;

namespace UI.Screens.InfoPopup
{
	[UiScreen(Type = ScreenType.PopupGoToTech)]
	public class GoToTechPopup : MonoBehaviour, IInitWithContext
	{
		[SerializeField]    
		private			SetPhrase				_title;
		
		private			UserInfo				_userInfo;
		private			Technology				_technology;
		private			UserInfo.Technology 	_userTechnology;

		public static void Show(Technology technology)
		{
			// A null technology opens nothing and shows no notification.
			if (technology == null)
				return;
			
			var userTechnology	= UserInfo.GetUserInfo().Technologies.Find(userTech => userTech.Id == technology.Id);
			
			if(TechnologiesScreen.CanShowInList(userTechnology))
			{
				UIManager.OpenScreen(ScreenType.PopupGoToTech, Utils.WrapToContext(technology, userTechnology));
			}
			else
			{
				Notification.Show(Assets.Scripts.ServerData.GeneratorUtils.GetPhrase(Storage.GetStorage(), "Notification_NoTechAvailable"), Notification.NotificationScreenType.Notification);
			}
		}
		
		public void InitWithContext(object context)
		{
			_userInfo				= _userInfo ?? UserInfo.GetUserInfo();
			_technology				= Utils.GetFromContext<Technology>(context);
			_userTechnology			= Utils.GetFromContext<UserInfo.Technology>(context);
			
			_title.UpdatePhrase(_technology.Title);
		}

        public void OnOkClick()
        {             
			if (UIManager.IsGlobeOpened()) 
			{
				CommandsStreams.Main.OnNext("GlobeUIController.forceHide");
			}
			CommandsStreams.Main.OnNext("UIManager.EventGoToScreenWithType", ScreenType.Base);
			
			// The steps inside run only in the callback, once the lab scene is open, so the
			// Laboratory screen opens before the technology is taken or its info is shown.
			BottomConroller.OpenSceneWithCallback(BottomConroller.BaseSceneType.Lab, () => 
			{
				UIManager.OpenScreen(ScreenType.Laboratory);
                
				// The user record's state is read when the callback runs, not when the popup
				// opened.
				if (_userTechnology.State.CurrentValue == UserInfo.Technology.StateE.ReadyForReceive)
				{
					TechnologyHandler.TakeTechnology(_userTechnology);
				}
				else 
				{
					UIManager.OpenScreen(ScreenType.TechnologyInfo, Utils.WrapToContext(_technology, _userTechnology));
				}
			});      
        }

		public void OnCancelClick()
		{
			CommandsStreams.Main.OnNext("UIManager.back");
		}
	}
}
