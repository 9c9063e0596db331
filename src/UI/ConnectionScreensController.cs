/*
 * Coordinates what the player sees around connection changes and each arrival at the base scene.
 * Initialize must run first: it stores the auth server and subscribes to connection state and to
 * events for tech works, forced updates, lost connection and reconnects. OnBaseSceneLoaded counts
 * loads and either starts the base sequence, or reconnects and leaves _shouldShowBase set for
 * OnConnectionStateChanged to retry on Connected. The base sequence is a coroutine that switches
 * to the base screen, loads the scene, sends first-entry statistics and shows popups in order.
 * _orderedScreensShow blocks overlapping runs until the special offers step ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerSide.Commands;
using GamePlay;
using ResourceManagment;
using ServerData;
using ServerSide;
using UI.Screens;
using UI.Screens.BaseMission;
using UnityEngine;
using ServerSide.Commands;
using CompositeDisposable = Yarx.CompositeDisposable;

namespace UI
{
    public class ConnectionScreensController : IDisposable
    {
        public const string EVENT_TECH_WORK_STARTED = "ConnectionScreensController.TechWorkStarted";
        public const string EVENT_TECH_WORK_FINISHED = "ConnectionScreensController.TechWorkFinished";
        public const string EVENT_NEED_UPDATE = "ConnectionScreensController.NeedUpdate";
        public const string EVENT_LOST_CONNECTION = "ConnectionScreensController.ConnectionLost";
        public const string EVENT_BASE_LOADED = "ConnectionScreensController.BaseLoaded";
        public const string BASE_START_COUNT_KEY = "baseStartCountKey";
        
        private CompositeDisposable _subscriptions;
        private int _techWorksExpireTime;

        public ConnectionScreensController()
        {
            BaseLoadingCount = 0;
        }

        /// <summary>
        /// True before any base load and on the first one, because OnBaseSceneLoaded increments the
        /// count before it is read.
        /// </summary>
        public bool IsFirstLoading
        {
            get { return BaseLoadingCount <= 1; }
        }

        public int BaseLoadingCount { get; private set; }

        public bool WasFocusedOnGlobePoint { get; private set; }

        public bool IsTechWorksActive { get; private set; }

        public bool IsNeedUpdateClient { get; private set; }

        /// <summary>
        /// Disposing old subscriptions first lets Initialize be called again without duplicating
        /// handlers. The popup controllers are recreated on each call.
        /// </summary>
        public void Initialize(AuthServer authServer)
        {
            _authServer = authServer;

            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new CompositeDisposable
            {
                _authServer.State.Subscribe(OnConnectionStateChanged),
                _authServer.UserInfoReceived.Subscribe(_newItemsScreenController.OnUserInfoReceived),

                CommandsStreams.Main.Subscribe <int, int, string>(EVENT_TECH_WORK_STARTED, OnStartTechWork),
                CommandsStreams.Main.Subscribe(EVENT_TECH_WORK_FINISHED, OnFinishTechWork),
                CommandsStreams.Main.Subscribe(EVENT_NEED_UPDATE, OnNeedUpdate),
                CommandsStreams.Main.Subscribe ("esrvConnection.bonusLogProcessed", _newItemsScreenController.TryShowNewLevelScreen),
                CommandsStreams.Main.Subscribe(EVENT_LOST_CONNECTION, OnConnectionLost),
                CommandsStreams.Main.Subscribe("AuthServerBehaviour.reconnect", OnStartReconnect)
            };

            _pvpUnlockScreenController = new PvPUnlockScreenController();
            _specialOffersScreenController = new SpecialOffersScreenController();
            _mailPopupController = new MailPopupController();
        }

        private void OnStartReconnect()
        {
            // The loader is shown only on the base scene, and only when neither the tech-work
            // screen nor the lost-connection screen owns the display.
            bool lostConnectionOpened = UIManager.GetOpenedScreens().Contains(ScreenType.LostConnection);

            if (!IsTechWorksActive && !lostConnectionOpened && AssetsLoader.IsBaseScene())
                LoaderScreenController.ShowLoader(this, false);
        }

        private void OnEndReconnect()
        {
            // The loader is hidden and story state is reset only after cached commands have been
            // sent, not as soon as the connection returns.
            LocalCommandCache.SendCachedCommands().Then(()=>
            {
                LoaderScreenController.HideLoader(this);
                StoryController.HardReset();
            });
        }

        public void OnBaseSceneLoaded()
        {
            Debug.Log("AuthServereBehaviour.OnBaseSceneLoaded");
            
            // Counted before the connection check, so IsFirstLoading already reflects this load
            // inside the base sequence.
            BaseLoadingCount++;

            if (_authServer.State.CurrentValue == AuthServer.StateE.Connected)
            {
                TryShowBaseFirstTime();
            }
            else
            {
                Debug.Log("ConnectionScreensController.OnBaseSceneLoaded");
                // The base is shown later by OnConnectionStateChanged once the reconnect reaches
                // Connected.
                _authServer.Reconnect();
                _shouldShowBase = true;
            }
        }

        /// <summary>
        /// While tech works are active, it reopens the tech-work screen with the stored expire time
        /// and returns false, so a pending base show stays pending. Otherwise it asks for the user
        /// info and returns true.
        /// </summary>
        private bool TryShowBaseFirstTime()
        {
            if (IsTechWorksActive)
            {
                UserInfo userInfo = _authServer.UserInfo.CurrentValue;

                int currentTime = Utils.GetUnixTimeStamp(userInfo.TimeManager.Now);
                
                OnStartTechWork(currentTime, _techWorksExpireTime, userInfo.Country.CurrentValue);
            }
            else
            {
                CommandsStreams.Main.OnNext<Action<UserInfo>>("AuthServerBehaviour.getUserInfo", ShowBase);

                return true;
            }
            return false;
        }


        private readonly NewItemsScreenController _newItemsScreenController = new NewItemsScreenController();

        private bool _orderedScreensShow;
        private AuthServer _authServer;
        private bool _shouldShowBase;
        private CompositeDisposable _subscriptionOnFocusPoint;

        private PvPUnlockScreenController _pvpUnlockScreenController;
        private SpecialOffersScreenController _specialOffersScreenController;
        private MailPopupController _mailPopupController;

        private void OnConnectionStateChanged(AuthServer.StateE connectionState)
        {
            if (connectionState != AuthServer.StateE.Connected)
            {
                return;
            }

            // Reaching Connected clears the tech-work flag, so the pending base show below can
            // proceed.
            IsTechWorksActive = false;

            if (Singleton<Common.ProxySceneLoader>.Instance.IsAtBase())
            {
                OnEndReconnect();
                CloseTechScreens();
            }

            if (_shouldShowBase)
            {
                if (TryShowBaseFirstTime())
                    _shouldShowBase = false;
            }
        }

        private void CloseTechScreens()
        {
            UIManager.CloseScreen(ScreenType.SplashScreen);
            UIManager.CloseScreen(ScreenType.TechWork);
            UIManager.CloseScreen(ScreenType.LostConnection);
            UIManager.CloseScreen(ScreenType.Connecting);
        }

        private void ShowBase(UserInfo userInfo)
        {
            // Guards against a second run while one is in progress; CallbackOnShownNewItems clears
            // the flag.
            if (_orderedScreensShow)
                return;

            _orderedScreensShow = true;
            _newItemsScreenController.WasNewItemsShown = false;

            WasFocusedOnGlobePoint = false;
            // One-shot listener: OnFocusOnLastPoint records the focus and disposes this
            // subscription on the first event.
            _subscriptionOnFocusPoint = new CompositeDisposable( new IDisposable[]
            {
                CommandsStreams.Main.Subscribe<int>("GlobeInitialPointProvider.EventFocusOnPoint", OnFocusOnLastPoint)
            });

            LocalCommandCache.SendCachedCommands().Then(() =>
            {
                Singleton<Network.DoOnMainThread>.Instance.StartCoroutine (ShowBaseCoroutine (userInfo));
            });
        }

        private IEnumerator ShowBaseCoroutine(UserInfo userInfo)
        {
            CommandsStreams.Main.OnNext<bool>("AssetsLoader.enableLoadingScreen", false);

            // Waits frame by frame while the auth server still has a finishFight command queued.
            while (_authServer.HasCommandInQueue("finishFight"))
            {
                yield return null;
            }

            UIManager.CloseScreen(ScreenType.SplashScreen);

            CommandsStreams.Main.OnNext<ScreenType>("UIManager.EventGoToScreenWithType", ScreenType.Base);

            if (UIManager.GetTopScreen() != ScreenType.Base)
            {
                CommandsStreams.Main.OnNext<ScreenType, bool>("UIManager.openScreen", ScreenType.Base, true);
            }

            ServerData.Storage storage = Storage.GetStorage();
            LastFightInfo lastFightInfo = LastFightInformation.LoadFightInfo();
            bool shouldFocusOnLastFight = FocusLastFightController.CanFocusOnLastPoint(storage, userInfo, lastFightInfo);
            bool shouldShowRecommendation = UpgradeRecommendationScreenController.ShouldShow (userInfo, lastFightInfo);

            // On later loads the upgrade recommendation takes precedence over focusing the globe
            // on the last fight. The first load shows neither.
            if (!IsFirstLoading)
            {
                if (shouldShowRecommendation)
                {
                    UpgradeRecommendationScreenController.ShowUpgradeRecommendation(lastFightInfo);
                }
                else if (shouldFocusOnLastFight)
                {
                    CommandsStreams.Main.OnNext<LastFightInfo>("GlobeUIController.EventShowLastFightPointAfterLoading", lastFightInfo);
                }
            }

            bool wasRecommendationOpened = UIManager.GetOpenedScreens().Contains(ScreenType.UpgradeRecomendation);
            // The base scene is force-loaded on the first load, or when no globe focus was
            // recorded and the recommendation screen is not open. Example: on a second load with
            // the recommendation open, the value is false and no scene is loaded here.
            bool shouldForceLoadBaseScene = IsFirstLoading || !(WasFocusedOnGlobePoint || wasRecommendationOpened);
            
            if (shouldForceLoadBaseScene)
            {
                // The test-mission scene variant is used only on later loads after a
                // base-defence-test mission.
                bool isLastFightBaseDefenceTest = !IsFirstLoading && IsLastFightBaseDefenceTest(lastFightInfo);
                BottomConroller.BaseSceneType sceneType = isLastFightBaseDefenceTest ? BottomConroller.BaseSceneType.TestModeMission : BottomConroller.BaseSceneType.Default;

                CommandsStreams.Main.OnNext<BottomConroller.BaseSceneType, Action>("BottomConroller.LoadSyncWithCallback", sceneType, null);
            }

            UpgradeRecommendationScreenController.Clear ();

            CommandsStreams.Main.OnNext("SoundManager.FadeAllIn");

            CommandsStreams.Main.OnNext<bool>("AssetsLoader.enableLoadingScreen", true);

            while (AssetsLoader.IsLoading())
            {
                yield return null;
            }

            CommandsStreams.Main.OnNext<bool>("AssetsLoader.enableLoadingScreen", false);


            // A missing key reads as "0". The stored counter makes each statistic go out once: 0
            // sends the first-entry stat and stores 1, 1 sends the second-entry stat and stores 2,
            // and 2 or more sends nothing.
            int baseStartCount = Utils.ToInt(Utils.GetValueAlways(userInfo.KeyValue, BASE_START_COUNT_KEY, "0"));

            if (IsFirstLoading && baseStartCount < 2)
            {
                GameCommandBase command = null;
                // The first entry also requires the last fight to be the configured first mission;
                // otherwise nothing is sent and the counter stays at 0.
                if (lastFightInfo.MissionId == Storage.GetStorage().Settings.FirstMission.Id &&
                    baseStartCount == 0)
                {
                    // Elapsed time since the proxy loader's StartTime, truncated by the int cast.
                    command = StatBaseCommand.CreateFirstBaseEnter(
                        (int) (Time.realtimeSinceStartup - Singleton<Common.ProxySceneLoader>.Instance.StartTime));
                    SetValueCommand.Exec(BASE_START_COUNT_KEY, "1", string.Empty);
                }
                else if (baseStartCount == 1)
                {
                    // Unlike the first entry, this uses time since application start.
                    command = StatBaseCommand.CreateSecondBaseEnter(
                        (int) Time.realtimeSinceStartup);
                    SetValueCommand.Exec(BASE_START_COUNT_KEY, "2", string.Empty);
                }

                if (command != null)
                {
                    CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
                }
            }

            CommandsStreams.Main.OnNext("NewLevelScreenShower.eventHandleNewLevelScreen");


            // New items, PvP unlock, special offers and the mail popup are shown one after another,
            // each waiting until the previous closes.
            yield return _newItemsScreenController.ShowNewItemsFromPrefs(false, () => _newItemsScreenController.WasNewItemsShown = true);
            yield return _pvpUnlockScreenController.OpenAndAwaitScreenClose(() => { });
            yield return _specialOffersScreenController.OpenAndAwaitScreenClose(CallbackOnShownNewItems);
            yield return _mailPopupController.OpenAndAwaitScreenClose(() => { });

            CommandsStreams.Main.OnNext<bool>("AssetsLoader.enableLoadingScreen", true);

            userInfo.SaveScienceBeforeFight();
        }

        /// <summary>
        /// Looks up the local game definition for the last fight's mission in storage.
        /// </summary>
        private bool IsLastFightBaseDefenceTest(LastFightInfo info)
        {
            Storage storage = Storage.GetStorage();
            ILocalGame localGame = storage.GetLocalGame(info.MissionId);
            return localGame.IsBaseDefenceTest();
        }

        /// <summary>
        /// The point id is unused; ShowBaseCoroutine only needs to know that a focus happened.
        /// </summary>
        private void OnFocusOnLastPoint(int pointId)
        {
            WasFocusedOnGlobePoint = true;
            Utils.DisposeAndSetNull(ref _subscriptionOnFocusPoint);
        }

        /// <summary>
        /// This is passed to the special offers step, so the base-loaded event fires, and a new
        /// ShowBase is allowed, only after that screen closes. The mail popup may still follow.
        /// </summary>
        private void CallbackOnShownNewItems()
        {
            CommandsStreams.Main.OnNext("StoryController.EventCenterLoaded");
            CommandsStreams.Main.OnNext(EVENT_BASE_LOADED, IsFirstLoading);
            _orderedScreensShow = false;
        }

        private void OnNeedUpdate()
        {
            // Once this is set, ConnectionUtils treats the client as not connected.
            IsNeedUpdateClient = true;
            CommandsStreams.Main.OnNext<ScreenType, bool, object>("UIManager.openScreenWithContext", ScreenType.UpdateScreen, true, new object());
        }

        private void OnConnectionLost()
        {
            // The Loading scene counts as base here, so the lost-connection screen can also appear
            // during loading.
            bool isAtBase = Singleton<Common.ProxySceneLoader>.Instance.IsAtBase() ||
                            Singleton<Common.ProxySceneLoader>.Instance.IsAtScene("Loading");

            if (isAtBase)
            {
                CommandsStreams.Main.OnNext<Action<ScreenType>>("UIManager.getActiveScreen",
                    screenType =>
                    {
                        // Screens that already explain the outage, or the HQ movie, are left
                        // alone. An active loader is hidden before the lost-connection screen
                        // opens.
                        if (screenType != ScreenType.LostConnection && 
                            screenType != ScreenType.TechWork && 
                            screenType != ScreenType.HQMovie)
                        {
                            if (screenType == ScreenType.Loader) LoaderScreenController.HideLoader(this);
                            UIManager.OpenScreen(ScreenType.LostConnection, new object(), false);
                            
                        }
                    });
            }
        }

        private void OnStartTechWork(int currentTime, int expireTime, string language)
        {   
            UserInfo userInfo = UserInfo.GetUserInfo();
            // Users allowed to skip tech works keep their connection and see no screen.
            if (userInfo != null && userInfo.CanSkipTechWorks.CurrentValue)
            {
                return;
            }

            IsTechWorksActive = true;
            _techWorksExpireTime = expireTime;

            if (_authServer != null)
            {
                // After this disconnect, the next Connected state, handled by
                // OnConnectionStateChanged, is what clears the flag and closes the tech screens.
                _authServer.Disconnect();
            }

            bool isAtBase = Singleton<Common.ProxySceneLoader>.Instance.IsAtBase() ||  
                Singleton<Common.ProxySceneLoader>.Instance.IsAtScene("Loading");

            // The screen is opened only when it is not already on top, and navigation to the base
            // screen happens first.
            if (isAtBase && UIManager.GetTopScreen() != ScreenType.TechWork)
            {
                CommandsStreams.Main.OnNext<ScreenType>("UIManager.EventGoToScreenWithType", ScreenType.Base);
                object context = Utils.WrapToContext(new object[] { new TechScreenArgs(expireTime, currentTime, language) });
                CommandsStreams.Main.OnNext<ScreenType, bool, object>("UIManager.openScreenWithContext", ScreenType.TechWork, true, context);
            }
        }

        private void OnFinishTechWork()
        {
            // Only the flag is cleared here; the tech-work screen is closed when the connection
            // returns at base.
            IsTechWorksActive = false;
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            Utils.DisposeAndSetNull(ref _pvpUnlockScreenController);
        }
    }
}
