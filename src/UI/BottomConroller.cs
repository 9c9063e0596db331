/*
 * Tracks which base location is current and switches between locations, either through the panel's
 * buttons or through commands on CommandsStreams.Main. Awake subscribes to the load and query
 * commands and wires each button. Every request goes through LoadScene, which maps alias types,
 * lets the HQ movie play first when needed, and then calls SwitchScene. SwitchScene publishes its
 * events only when the type really changes, but it always runs the callback. The static helpers
 * let other code request a switch or read the current type without a reference to the panel, and
 * OnDestroy releases the subscriptions and the notifications controller.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using BaseScene;
using UI.Notifications;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI
{
    /// <summary>
    /// Bottom panel of the base: one button per base location. Switching a location activates its
    /// BaseLocation objects and reports the previous and the new type.
    /// </summary>
    public class BottomConroller : MonoBehaviour
    {
        /// <summary>
        /// Keys on CommandsStreams.Main. The first four are commands this class handles and the
        /// last two are notifications it sends; EVENT_LOAD_SCENE is also sent on every switch.
        /// </summary>
        public const string EVENT_LOAD_SCENE = "BottomConroller.LoadScene";
        public const string EVENT_LOAD_SCENE_WITH_CALLBACK = "BottomConroller.LoadSceneWithCallback";
        public const string EVENT_LOAD_SYNC_WITH_CALLBACK = "BottomConroller.LoadSyncWithCallback";
        public const string EVENT_GET_SCENE_TYPE = "BottomConroller.EventGetSceneType";
        public const string EVENT_BASE_SCENE_BEFORE_CHANGE = "BottomConroller.BaseSceneBeforeChange";
        public const string EVENT_BASE_SCENE_LOADED = "BottomConroller.BaseSceneLoaded";

        /// <summary>
        /// GetCurrentScene returns None when nothing answers, and Unknown is the start value.
        /// LoadScene maps the aliases Default to Center and TestModeMission to Polygon.
        /// </summary>
        public enum BaseSceneType
        {
            None,
            Unknown,
            Default,
            Center,
            Hq,
            Lab,
            Production,
            Hangar,
            Polygon,
            TestModeMission
        }

        /// <summary>
        /// Button may be left empty, in which case the entry gets no click listener; the
        /// notifications controller receives the whole list.
        /// </summary>
        [Serializable]
        public class BaseScene
        {
            public BaseSceneType SceneType;
            public Button Button;
            public Animator ButtonAnimator;
        }

        [SerializeField] private List<BaseScene> _scenes;

        private readonly HqMovieController _hqMovieController = new HqMovieController();
        /// <summary>
        /// Unknown matches no real location, so the first load of any real location always counts
        /// as a change.
        /// </summary>
        private BaseSceneType _currentScene = BaseSceneType.Unknown;
        private CompositeDisposable _subscriptions;
        private FeaturesNotificationsController _notificationsController;

        private void Awake()
        {
            // A plain EVENT_LOAD_SCENE request for the current location is ignored. The callback
            // variants always reach LoadScene, so their callback still runs.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<BaseSceneType>(EVENT_LOAD_SCENE, type => { if (type != _currentScene) LoadScene(type, null); }),
                CommandsStreams.Main.Subscribe<BaseSceneType, Action>(EVENT_LOAD_SCENE_WITH_CALLBACK, LoadScene),
                CommandsStreams.Main.Subscribe<BaseSceneType, Action>(EVENT_LOAD_SYNC_WITH_CALLBACK, LoadScene),
                CommandsStreams.Main.Subscribe<Action<BaseSceneType>>(EVENT_GET_SCENE_TYPE, callback => callback(_currentScene))
            };

            foreach (BaseScene scene in _scenes)
            {
                // Read once here, so each listener keeps the type the entry had at Awake.
                BaseSceneType sceneType = scene.SceneType;
                if (scene.Button != null)
                {
                    scene.Button.onClick.AddListener(() => LoadScene(sceneType, null));
                }
            }
        }

        private void Start()
        {
            // Built in Start rather than Awake, so OnDestroy checks it for null before disposing.
            _notificationsController = new FeaturesNotificationsController(_scenes);
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            if (_notificationsController != null)
            {
                _notificationsController.Dispose();
                _notificationsController = null;
            }
        }

        /// <summary>
        /// Example: a request for Default becomes Center. If ShowQHBaseMovieIfNeed returns true,
        /// the switch is left to the callback passed to it; otherwise SwitchScene runs at once.
        /// </summary>
        private void LoadScene(BaseSceneType sceneType, Action callback)
        {
            // Default is the central base; the base defence test runs on the polygon.
            if (sceneType == BaseSceneType.Default)
            {
                sceneType = BaseSceneType.Center;
            }
            else if (sceneType == BaseSceneType.TestModeMission)
            {
                sceneType = BaseSceneType.Polygon;
            }

            // The HQ movie, when it has to be shown, plays before the HQ opens.
            if (_hqMovieController.ShowQHBaseMovieIfNeed(sceneType, () => SwitchScene(sceneType, callback)))
            {
                return;
            }

            SwitchScene(sceneType, callback);
        }

        private void SwitchScene(BaseSceneType sceneType, Action callback)
        {
            // A repeated request for the current location sends no events but still runs the
            // callback.
            if (sceneType != _currentScene)
            {
                BaseSceneType prevScene = _currentScene;
                // Sent before _currentScene changes, so while it is handled the current type is
                // still the old one.
                CommandsStreams.Main.OnNext(EVENT_BASE_SCENE_BEFORE_CHANGE, sceneType);
                _currentScene = sceneType;
                CommandsStreams.Main.OnNext(BaseLocation.EVENT_ACTIVATE_LOCATION, sceneType);
                // This object listens to this event too. Because _currentScene has already been
                // updated, its own handler sees no change and does not call LoadScene again.
                CommandsStreams.Main.OnNext(EVENT_LOAD_SCENE, sceneType);
                CommandsStreams.Main.OnNext(EVENT_BASE_SCENE_LOADED, prevScene, sceneType);
            }

            if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// Answers None when no bottom panel is listening.
        /// </summary>
        public static BaseSceneType GetCurrentScene()
        {
            // The value is read right after OnNext, so only an answer given during that call
            // counts; otherwise None is returned.
            var sceneType = BaseSceneType.None;
            CommandsStreams.Main.OnNext<Action<BaseSceneType>>(EVENT_GET_SCENE_TYPE, type =>
            {
                sceneType = type;
            });
            return sceneType;
        }

        public static void OpenSceneWithCallback(BaseSceneType sceneType, Action callback)
        {
            CommandsStreams.Main.OnNext<BaseSceneType, Action>(EVENT_LOAD_SCENE_WITH_CALLBACK, sceneType, callback);
        }

        /// <summary>
        /// Switches to the location, then opens the screen on it and runs onOpened.
        /// </summary>
        public static void OpenScreen(BaseSceneType sceneType, ScreenType screenType, object context = null, Action onOpened = null)
        {
            // UIManager.OpenScreen runs only after the switch, or after the HQ movie when it is
            // shown first.
            OpenSceneWithCallback(sceneType, () =>
            {
                UIManager.OpenScreen(screenType, context);
                if (onOpened != null)
                {
                    onOpened();
                }
            });
        }
    }
}
