/*
 * Listens on the message stream while enabled and, when asked, queues the screens for a level-up
 * and a science-level-up. It compares the player's current levels with the last-shown values
 * stored in PlayerPrefs, which default to 1. It then passes every queued screen to
 * UIManager.FlowScreens in one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using Assets.Scripts.Common;
using Common;
using Common.Facebook;
using ServerData;
using ServerSide;
using Utils = Assets.Scripts.Common.Utils;

namespace GamePlay
{
	public class NewLevelScreenShower : MonoBehaviour
	{
		public const string EVENT_HANDLE_NEW_LEVEL_SCREEN = "NewLevelScreenShower.eventHandleNewLevelScreen";
		private const string LAST_SHOWN_NEW_LEVEL_SCREEN_INT = "LAST_SHOWN_NEW_LEVEL_SCREEN";
		private const string LAST_SHOWN_NEW_SCIENCE_LEVEL_SCREEN_INT = "LAST_SHOWN_NEW_SCIENCE_LEVEL_SCREEN";
		
		private IDisposable _baseLoadedSubscription;

		/// <summary>
		/// Every write saves PlayerPrefs at once.
		/// </summary>
		public static int LastShownNewLevelScreen
		{
			get { return PlayerPrefs.GetInt(LAST_SHOWN_NEW_LEVEL_SCREEN_INT, 1); }
			set
			{
				PlayerPrefs.SetInt(LAST_SHOWN_NEW_LEVEL_SCREEN_INT, value);
				PlayerPrefs.Save();
			}
		}

		public static int LastShownNewScienceLevelScreen
		{
			get { return PlayerPrefs.GetInt(LAST_SHOWN_NEW_SCIENCE_LEVEL_SCREEN_INT, 1); }
			set
			{
				PlayerPrefs.SetInt(LAST_SHOWN_NEW_SCIENCE_LEVEL_SCREEN_INT, value);
				PlayerPrefs.Save();
			}
		}

		private void OnEnable()
		{
			_baseLoadedSubscription = CommandsStreams.Main.Subscribe(EVENT_HANDLE_NEW_LEVEL_SCREEN, OnHandleNewLevelScreen);
		}

		private void OnHandleNewLevelScreen()
		{
			var info = UserInfo.GetUserInfo();
			var newLevel = info.Level.CurrentValue;
			var currentScienceLevel = info.ScientificLevel.CurrentValue;

			var screensToShow = new List<UIManager.FlowScreenItem>();

			if (LastShownNewLevelScreen < newLevel)
			{
				// Each screen reached here also logs the achieved-level event for the new level.
				screensToShow.Add(new UIManager.FlowScreenItem(ScreenType.NewLevelScreen, new object(), false));
				FacebookUtils.LogAchievedLevelEvent(newLevel);
			}

			if (LastShownNewScienceLevelScreen < currentScienceLevel)
			{
				screensToShow.Add(new UIManager.FlowScreenItem(ScreenType.NewScienceLevelScreen, new object(), false));

				var helicopters = Storage.GetStorage().Helicopters;
				// Helicopters is keyed, so FirstOrDefault yields a default pair with a null Value
				// when none matches. That makes the null check below the case with no helicopter.
				var helicopter = helicopters.FirstOrDefault(h => h.Value.ScientificProgressLevel == currentScienceLevel).Value;
				if (helicopter != null)
				{
					var interfaceItem = InterfaceLockersState.UnlockableItems.HangarButton;
					var isUnlocked = UserInfo.GetUserInfo().InteraceLockerState.IsItemUnlocked(interfaceItem);
					// The context carries the helicopter and whether the hangar button is still
					// locked.
					var newHelicopterPopupContext = Utils.WrapToContext(helicopter, !isUnlocked);

					screensToShow.Add(new UIManager.FlowScreenItem(ScreenType.NewHelicopterPopup, newHelicopterPopupContext, false));
				}
			}

			UIManager.FlowScreens(screensToShow);
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _baseLoadedSubscription);
		}
	}
}
