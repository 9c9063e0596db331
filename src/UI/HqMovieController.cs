/*
 * Shows the HQ base movie when the HQ scene opens, if the console flag or the user's state calls
 * for it. A true result means the movie screen is open and the caller's onComplete will run once
 * the screen reports it is ready to close. On a false result nothing is stored and this class
 * never calls onComplete. Only the ready-for-close callback does real work; the other two
 * callbacks just log.
 */
using System;
using Assets.Scripts.Common;
using ServerSide;
using ServerSide.Commands;
using UI.Screens;
using Yarx;
using UnityEngine;

namespace UI
{
    public class HqMovieController
    {
        private const string VIDEO_CODE = "hq";
        private Action _onComplete;

        public bool ShowQHBaseMovieIfNeed(BottomConroller.BaseSceneType sceneType, Action onComplete)
        {
            var needToShowMovie = ConsoleManager.EnableHQVideo || UserInfo.GetUserInfo().MustShowHQMovie();
            if (sceneType == BottomConroller.BaseSceneType.Hq && needToShowMovie)
            {
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                var screenData = Assets.Scripts.Common.Utils.WrapToContext(new object[]
                {
                    new IntroMovieScreen.OnFinishCallback(OnMovieFinished), 
                    new IntroMovieScreen.OnReadyForCloseCallback(OnIntroReadyForRemoving),
                    new IntroMovieScreen.OnReadyCallback(OnMovieReadyToShow), VIDEO_CODE
                });
                UIManager.OpenScreen(ScreenType.HQMovie, screenData, false);
                // Sound stays off until OnIntroReadyForRemoving asks the sound manager to reapply
                // its settings.
                CommandsStreams.Main.OnNext("SoundManager.DisableSound");
                _onComplete = onComplete;

                return true;
            }
            return false;
        }

        private void OnMovieFinished()
        {
            Debug.Log("OnMovieFinished");
        }

        private void OnIntroReadyForRemoving()
        {
            var userInfo = UserInfo.GetUserInfo();
            // The start stat is sent only while the user is not yet marked as started, and the
            // mark that follows keeps it from going out again.
            if (userInfo.IsNotHQMovieStarted())
            {
                CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", MovieStatCommand.CreateStart(VIDEO_CODE));
                userInfo.SetHQStarted();
            }
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            Debug.Log("OnIntroReadyForRemoving");
            UserInfo.GetUserInfo().SetHQMovieAsShown();
            // Runs the callback stored by the last ShowQHBaseMovieIfNeed call, before sound is
            // restored and the screen is closed.
            _onComplete();
            CommandsStreams.Main.OnNext("SoundManager.UpdateSettings");
            UIManager.CloseScreen(ScreenType.HQMovie);
        }

        private void OnMovieReadyToShow()
        {
            Debug.Log("OnMovieReadyToShow");
        }
    }
}
