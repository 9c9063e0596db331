/*
 * Decides, from the distance to the nearest globe point, whether to show or hide the daily quests
 * screen. It learns the active screen by sending the UI manager a callback command and comparing
 * the answer with DailyQuestsScreen. Being farther than the showing distance opens the screen, and
 * being within it returns to the globe screen. Each action also fires when the nearest point
 * changes and invokes its matching callback.
 */
using System;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Screens.BaseMission
{
    [Obsolete]
	public class DailyQuestsScreenController
	{
        private float _showingDistance;
        
	    public DailyQuestsScreenController(float showingDistance)
	    {
            _showingDistance = showingDistance;
	    }

	    private ScreenType GetLastOpened()
		{
			var lastOpenedScreen = ScreenType.Base;
			// The answer counts only if the callback runs synchronously inside OnNext; with no
			// answer, Base is returned.
			CommandsStreams.Main.OnNext("UIManager.getActiveScreen", new Action<ScreenType>(screenType => lastOpenedScreen = screenType));

			return lastOpenedScreen;
		}

		public void UpdateDailyQuestsScreen(float distanceToNearest, bool nearestPointChanged, Action onShowDailyScreen, Action onHideDailyScreen)
		{
			bool isScreenHide = distanceToNearest > _showingDistance;
			bool isScreenOpen = IsDailyQuestsOpened();
			// With a showing distance of 5, a distance of 8 opens the screen unless it is already
			// open and the point is unchanged. A distance of 3 returns to the globe if the quests
			// screen is open or the point changed.
			if (isScreenHide && (!isScreenOpen || nearestPointChanged))
			{
				CommandsStreams.Main.OnNext("UIManager.EventGoToScreenWithType", ScreenType.GlobeScreen);
				UIManager.OpenScreen(ScreenType.DailyQuestsScreen, null, false);
				onShowDailyScreen.SafeInvoke();
			}
			else if (!isScreenHide && (isScreenOpen || nearestPointChanged))
			{
				CommandsStreams.Main.OnNext("UIManager.EventGoToScreenWithType", ScreenType.GlobeScreen);
				onHideDailyScreen.SafeInvoke();
			}
		}

		public bool IsDailyQuestsOpened()
		{
			return GetLastOpened() == ScreenType.DailyQuestsScreen;
		}
	}
}
