/*
 * Decides when to open the Rate Us screen. A first showing waits until the task named in settings
 * is completed and no blocking popup is open, and happens only while no showing time is stored.
 * Later showings come when the resource popup closes after reactor resources were collected. Every
 * attempt is dropped once the game is marked rated or while the cooldown since the stored showing
 * time runs, and each successful one stores the current Unix time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerSide.Commands;
using ServerData;
using ServerSide;
using UnityEngine;
using Yarx;

namespace UI.Screens.RateUs
{
    public class RateUsController : MonoBehaviour
    {
        public const string WAS_RATED_KEY = "WAS_GAME_RATED";
        private const string LAST_RATE_US_TIME_KEY = "LAST_RATEUS_TIME";
        private CompositeDisposable _subscriptions;
        /// <summary>
        /// Set when reactor resources are collected and read when the resource popup closes.
        /// </summary>
        private bool _isResoursecCollected;

        private void OnEnable()
        {
            // Runs the first-showing check on every enable; OnTasksUpdated restarts it when tasks
            // change.
            StartCoroutine(ShowRateUsOnLoadIfRequirementCompleted());
            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("ReactorController.eventResourcesWasCollected",
                    OnReactorResourcesCollected),
                CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed", OnCloseScreen),
                CommandsStreams.Main.Subscribe("UserInfo.TasksUpdated", OnTasksUpdated)
            };
        }

        private IEnumerator ShowRateUsOnLoadIfRequirementCompleted()
        {
            // Waits one frame before reading task and screen state.
            yield return null;
            var completed = IsRateUsTaskRequirementCompleted();
            if (completed && (WasRateUsShownBefore() == false))
            {
                // Polls every frame while a blocking screen is open; once none is, it waits two
                // more frames and loops to check again, so a popup opened right after another
                // closes still blocks the showing.
                while (ShouldWaitWhileOpened(UIManager.GetOpenedScreens()))
                {
                    yield return null;

                    if (ShouldWaitWhileOpened(UIManager.GetOpenedScreens()) == false)
                    {
                        yield return null;
                        yield return null;
                    }

                }
                TryShowRateUs();
            }
        }
        
        private void OnTasksUpdated()
        {
            // Stopping first keeps a single check coroutine running when tasks update repeatedly.
            StopAllCoroutines();
            StartCoroutine(ShowRateUsOnLoadIfRequirementCompleted());
        }

        private static bool ShouldWaitWhileOpened(List<ScreenType> openedScreens)
        {
            var screensBlockingRateUs = new List<ScreenType>()
            {
                ScreenType.Dialog,
                ScreenType.NewLevelScreen,
                ScreenType.NewCompanionPopup,
                ScreenType.NewHelicopterPopup,
                ScreenType.NewLeague,
                ScreenType.NewQuestItemPopup,
                ScreenType.NewTechnologyPopup,
                ScreenType.TechnologyReady,
                ScreenType.TechnologyInfo
            };
            foreach (ScreenType screenType in openedScreens)
            {
                if (screensBlockingRateUs.Contains(screenType))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool WasGameRatedBefore()
        {
            var userInfo = UserInfo.GetUserInfo();
            var userKeyValueDictionary = userInfo.KeyValue;
            if (userKeyValueDictionary.ContainsKey(WAS_RATED_KEY))
            {
                return true;
            }
            return false;
        }

        private static bool WasRateUsShownBefore()
        {
            var lastShowingTimestamp = GetLastShowingTimestamp();
            return lastShowingTimestamp != null;
        }

        private void OnCloseScreen(ScreenType screenType)
        {
            if (screenType == ScreenType.GetResourcePopup && _isResoursecCollected)
            {
                // The flag is cleared only here, so while Rate Us has never been shown it stays
                // set across popup closings.
                if (WasRateUsShownBefore())
                {
                    TryShowRateUs();
                    _isResoursecCollected = false;
                }
            }
        }

        private void OnReactorResourcesCollected()
        {
            _isResoursecCollected = true;
        }

        private static void TryShowRateUs()
        {
            // The mere presence of the rated key ends every attempt, whatever its value.
            if (WasGameRatedBefore())
            {
                return;
            }
            if (IsCooldownExpired())
            {
                UIManager.OpenScreen(ScreenType.RateUsScreen);
                // This stored time both starts the cooldown and makes WasRateUsShownBefore true
                // from then on.
                SetValueCommand.Exec(LAST_RATE_US_TIME_KEY, Utils.GetUnixTimeStamp(DateTime.Now).ToString());
            }
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private static int? GetLastShowingTimestamp()
        {
            var userInfo = UserInfo.GetUserInfo();
            var userKeyValueDictionary = userInfo.KeyValue;
            if (userKeyValueDictionary.ContainsKey(LAST_RATE_US_TIME_KEY))
            {
                int result = 0;
                // A value that fails to parse leaves result at 0, so the key still counts as a
                // showing at time 0.
                int.TryParse(userKeyValueDictionary[LAST_RATE_US_TIME_KEY], out result);
                return result;
            }
            return null;
        }

        private static bool IsCooldownExpired()
        {
            var value = GetLastShowingTimestamp();
            // With no stored time the start is 0, so a cooldown of 86400 ends at 86400, long past.
            // With 1000000 stored, the screen opens only once the current time exceeds 1086400.
            int lastTimestamp = value != null ? (int)value : 0;
            var storage = Storage.GetStorage();
            var cooldonwTimeStamp = lastTimestamp + storage.Settings.CooldownRateUsInSec;
            return Utils.GetUnixTimeStamp(DateTime.Now) > cooldonwTimeStamp;
        }

        private static bool IsRateUsTaskRequirementCompleted()
        {
            var storage = Storage.GetStorage();
            var taskRequiredToOpen = storage.Settings.OpenRateUsTask;
            var userInfo = UserInfo.GetUserInfo();
            var completed = userInfo.Tasks.IsCompleted(taskRequiredToOpen);
            return completed;
        }
    }
}
