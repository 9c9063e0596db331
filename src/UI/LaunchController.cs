/*
 * Runs game startup. It opens the splash screen, waits until the splash screen closes or its load
 * command fires, waits for a server connection, then requests the user info. With the user info it
 * waits for the connection again. If the first mission has been passed it loads the Base scene;
 * otherwise it creates the benchmark controller and tries to show the first mission, and loads
 * Base if that fails.
 */
using System.Collections;
using Network;
using UI.Screens.FightPrepare;
using UI.Screens.SplashScreen;
using UnityEngine;
using UnityEngine.SceneManagement;
using Yarx;
using GamePlay;

using UnityEngine.Assertions;
using UnityEngine.UI;
using System;
using Assets.Scripts.Common;
using ServerSide;
using ServerSide.UserInfoComponents;

namespace UI
{
    public class LaunchController : MonoBehaviour
    {
        [SerializeField] private GraphicsBenchmarkController _benchmarkController;
        private CompositeDisposable _subscriptions;
        private bool _splashScreenClosedOrAnimationFinished;


        private void Start()
        {
            ConsoleManager.SampleTime("Start game");

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed", OnScreenClosed)
            };

            // OnSplashScreenClosed is passed as the splash screen's load command, a second route
            // to the same flag besides the screen-closed event.
            var command = Utils.WrapToContext(new SplashScreen.OnLoadCommand(OnSplashScreenClosed));
            CommandsStreams.Main.OnNext("UIManager.openScreenWithContext", ScreenType.SplashScreen, true, command);

            LastFightInformation.ClearLastTerrorPointId();
            StartCoroutine(SubscribeForServer());
        }

        private IEnumerator SubscribeForServer()
        {
            // Polls once per frame until either splash callback sets the flag.
            while (!_splashScreenClosedOrAnimationFinished)
            {
                yield return null;
            }
            
            yield return StartCoroutine(ConnectionUtils.WaitConnection());
            CommandsStreams.Main.OnNext("AuthServerBehaviour.getUserInfo", (Action<UserInfo>) OnReceiveUserInfo);
        }

        private void OnReceiveUserInfo(UserInfo userInfo)
        {
            StartCoroutine(StartGame(userInfo));
        }

        private IEnumerator StartGame(UserInfo userInfo)
        {
            ConsoleManager.SampleTime("Receive user info");
            yield return StartCoroutine(ConnectionUtils.WaitConnection());

            // Because of short-circuiting, the benchmark controller is created only when the first
            // mission has not been passed.
            if (FirstMission.IsFirstMissionPassed(userInfo) || !TryStartFirstMissionWithBenchmark(userInfo))
            {
                LoadBase();
            }
        }

        private static void LoadBase()
        {
            SceneManager.LoadScene("Base");
            ConsoleManager.SampleTime("Open base scene");
        }

        private bool TryStartNetworkFight(UserInfo userInfo)
        {
            var fightInfo = userInfo.FightInfo;
            if (fightInfo == null)
            {
                return false;
            }
            
            var authKey = fightInfo.AuthKey.CurrentValue;
            if (string.IsNullOrEmpty(authKey))
            {
                return false;
            }

            CommandsStreams.Main.OnNext("Connector.reconnectFight", fightInfo);
            return true;
        }

        private bool TryStartFirstMissionWithBenchmark(UserInfo userInfo)
        {
            ConsoleManager.SampleTime("Start benchmark");
            // Instantiating runs the benchmark's Awake right away, so it is subscribed to scene
            // loads before the first mission scene can load.
            Instantiate(_benchmarkController);
            return FirstMission.TryShow(userInfo);
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnScreenClosed(ScreenType screenType)
        {
            if (screenType == ScreenType.SplashScreen)
            {
                OnSplashScreenClosed();
            }
        }

        private void OnSplashScreenClosed()
        {
            _splashScreenClosedOrAnimationFinished = true;
        }
    }
}
