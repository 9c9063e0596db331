/*
 * Restarts the game by reloading scenes and destroying a fixed list of persistent singletons. A
 * restart request that arrives at the base runs at once. One that arrives elsewhere is deferred
 * with a flag and carried out when the local game closes or the base finishes loading. Other code
 * reads that flag by sending a callback over the main command stream, which this controller
 * answers.
 */
namespace ServerSide
{
    using System;

    using Assets.Scripts.Common;


    using UnityEngine;
    using UnityEngine.SceneManagement;

    using Object = UnityEngine.Object;

    public class RestartGameController : Singleton<RestartGameController>
    {
        public const string EVENT_RESTART_GAME = "RestartGameController.eventRestart";

        public const string EVENT_GET_RESTART_STATE = "RestartGameController.eventGetRestart";

        /// <summary>
        /// Includes this controller's own type, so a restart also destroys its GameObject, and its
        /// subscriptions are disposed in OnDestroy.
        /// </summary>
        private readonly Type[] _singletonsThatShouldBeDestroyed =
            {
                typeof(AuthServerBehaviour),
                typeof(UI.QualitySettingsController),
                typeof(ConsoleWrapper),
                typeof(UI.AndroidBackController),
                typeof(RestartGameController),
                typeof(VideoAdController)
            };

        private Yarx.CompositeDisposable _subscriptions;

        /// <summary>
        /// Set only when a restart is requested away from the base, and cleared just before the
        /// deferred restart runs.
        /// </summary>
        private bool _shouldRestartGameOnLoadingBase;

        public RestartGameController()
        {
        }

        protected override void Awake()
        {
            base.Awake();

            _subscriptions = new Yarx.CompositeDisposable
            {
                CommandsStreams.Main.Subscribe(EVENT_RESTART_GAME, TryRestartGame),
                CommandsStreams.Network.Subscribe("Connector.localGameClose", TryRestartOnExitOrLoadBase),
                CommandsStreams.Main.Subscribe<bool>("ConnectionScreensController.BaseLoaded", (isFirstTime) => TryRestartOnExitOrLoadBase()),
                CommandsStreams.Main.Subscribe<Action<bool>>(EVENT_GET_RESTART_STATE, OnGetRestartState)
            };
        }

        /// <summary>
        /// The answer comes back through the callback. If nothing handles the event before OnNext
        /// returns, the default false is returned.
        /// </summary>
        public static bool ShouldRestartOnExitFight()
        {
            var shouldRestart = false;

            CommandsStreams.Main.OnNext(EVENT_GET_RESTART_STATE, (Action<bool>)((state) => shouldRestart = state));

            return shouldRestart;
        }

        private void OnGetRestartState(Action<bool> setRestartState)
        {
            setRestartState(_shouldRestartGameOnLoadingBase);
        }

        private void TryRestartOnExitOrLoadBase()
        {
            if (_shouldRestartGameOnLoadingBase)
            {
                // Cleared before RestartGame so that a later base load or local game close does
                // not restart again.
                _shouldRestartGameOnLoadingBase = false;
                RestartGame();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void TryRestartGame()
        {
            if (Singleton<Common.ProxySceneLoader>.Instance.IsAtBase())
            {
                RestartGame();
            }
            else
            {
                _shouldRestartGameOnLoadingBase = true;
            }
        }

        private void RestartGame()
        {
            var userInfo = UserInfo.GetUserInfo();
            if (userInfo != null)
            {
                // The cached splash context is also pointed at the splash screen, alongside
                // opening that screen directly below.
                userInfo.CachedSplashScreenContext.ScreenType = ScreenType.SplashScreen;
            }

            UIManager.OpenScreen(ScreenType.SplashScreen, true, false);

            SceneManager.LoadScene("ProxyScene");
            // Command channels are reset before the singletons are destroyed, including this
            // controller.
            CommandsStreams.ResetChans();
            DestroySingletons();

            // Unused assets are unloaded and memory is collected between leaving the old scenes
            // and loading the Loading scene.
            Resources.UnloadUnusedAssets();
            GC.Collect();

            SceneManager.LoadScene("Loading");
        }

        private void DestroySingletons()
        {
            foreach (var singletonType in _singletonsThatShouldBeDestroyed)
            {
                // Finds the first active object of each type. A type with no live instance is
                // skipped.
                var singleton = FindObjectOfType(singletonType) as MonoBehaviour;
                if (singleton != null)
                {
                    Destroy(singleton.gameObject);
                }
            }
        }
    }
}
