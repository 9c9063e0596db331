/*
 * Renders a 3D model for the active UI screen into a RawImage. Requests arrive over
 * CommandsStreams.Main. Setting a target picks the IScreenModelController child whose ScreenType
 * matches, deactivates and disposes the previous one, and activates the new one with its matching
 * background. It then schedules a render texture for the image on LateUpdate. Closing or unsetting
 * that same screen resets to ScreenType.Base, which shows nothing. Item models are loaded from an
 * asset bundle or from Resources into the view root of a screen, only the most recent request is
 * instantiated, and the root can be shifted horizontally to line up with a UI placeholder.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Common;
using Common;
using Common.AnimationUtils;
using Common.Scheduler;
using GamePlay;
using ResourceManagment;
using ServerData;
using UI.Screens.FightPrepare;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

#endregion

namespace UI
{
    /// <summary>
    ///  Класс работы с 3D моделью на экранах интерфейса
    ///  Модели рендерятся камерой _camera в RenderTexture и выводятся в RawImage на UI
    /// </summary>
    public class ScreenModelView : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Renders the view roots into the texture; it is enabled only while a target has both an
        /// image and a matching view.
        /// </summary>
        [SerializeField]
        private Camera _camera;

        /// <summary>
        /// Camera of the UI canvas, used together with _camera to turn a placeholder's position
        /// into a world x for the view root.
        /// </summary>
        [SerializeField]
        private Camera _uiCamera;

        /// <summary>
        /// Filled in Start from the children, inactive ones included; it is empty until then, so
        /// targets set earlier find no view.
        /// </summary>
        private IScreenModelController[] _views = new IScreenModelController[0];

        /// <summary>
        /// Each object is shown only while a target of the same ScreenType is set; all of them are
        /// hidden on reset.
        /// </summary>
        [SerializeField]
        private List<BackgroundSetting> _backgrounds = new List<BackgroundSetting>();

        private CompositeDisposable _subscriptions;

        /// <summary>
        /// Texture the camera renders into, handed back to the TexturesPool by ReleaseTexture.
        /// </summary>
        private RenderTexture _texture;
        private RawImage _rawImage;

        /// <summary>
        /// Controller whose root is active now; it is deactivated and disposed when the next target
        /// is set.
        /// </summary>
        private IScreenModelController _currentView;

        /// <summary>
        /// Prefab paths loaded since the last unload, used as a counter for when to call
        /// Resources.UnloadUnusedAssets.
        /// </summary>
        private readonly HashSet<string> _loadedItemModels = new HashSet<string>();

        /// <summary>
        /// Pending LateUpdate action that creates the render texture, kept so a later target can
        /// dispose it before scheduling its own.
        /// </summary>
        private ScheduledFrameAction _createRenderTexture;

        /// <summary>
        /// View root that received the last loaded item model; this is the transform moved to
        /// follow the UI placeholder.
        /// </summary>
        private Transform _transformForUiPlaceholder;

        #endregion

        #region Constants

        /// <summary>
        /// The payload is an Action&lt;Camera&gt; callback that receives the model camera.
        /// </summary>
        public const string EVENT_GET_CAMERA_TARGET     = "FightPrepareCharacterView.eventGetCameraTarget";
        public const string EVENT_SET_CAMERA_TARGET     = "FightPrepareCharacterView.eventSetCameraTarget";
        public const string EVENT_RESET_CAMERA_TARGET   = "FightPrepareCharacterView.eventResetCameraTarget";
        public const string EVENT_UNSET_CAMERA_TARGET   = "FightPrepareCharacterView.eventUnsetCameraTarget";

        public const string EVENT_SET_ITEM_MODEL        = "FightPrepareCharacterView.eventSetItemModel";

        /// <summary>
        /// Имя параметра в анимации "interface" (он установлен во всех моделях в их аниматорах анимаций)
        /// </summary>
        private const string ANIMATOR_PARAMETER_INTERFACE_NAME = "interface";

        /// <summary>
        /// Значение параметра анимации 1 - когда мы на экране и хотим перекрыть другие анимации
        /// </summary>
        private const int ANIMATOR_PARAMETER_INTERFACE_VALUE = 1;

        #endregion

        #region Properties

        public Camera Camera
        {
            get
            {
                return _camera;
            }
        }

        #endregion

        /// <summary>
        /// Points the model camera at the raw image of the screen.
        /// </summary>
        public static void SetCameraTarget(RawImage rawImage, ScreenType screenType)
        {
            // Only publishes the request; the instance subscribed in Awake handles it, so nothing
            // happens unless a ScreenModelView exists.
            CommandsStreams.Main.OnNext(EVENT_SET_CAMERA_TARGET, rawImage, screenType);
        }

        /// <summary>
        /// Resets the camera target only if it was set for this screen.
        /// </summary>
        public static void UnsetCameraTarget(ScreenType screenType)
        {
            // Handled by OnScreenClosed, so it has no effect if another screen has set the target
            // since.
            CommandsStreams.Main.OnNext(EVENT_UNSET_CAMERA_TARGET, screenType);
        }

        #region BehaviorMethods

        /// <summary>
        /// MB
        /// </summary>
        private void Awake()
        {
            _subscriptions = new CompositeDisposable();

            _subscriptions.Add(CommandsStreams.Main.Subscribe<RawImage, ScreenType>(EVENT_SET_CAMERA_TARGET, OnSetCameraTarget));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Action<Camera>>(EVENT_GET_CAMERA_TARGET, GetCamera));
            _subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_RESET_CAMERA_TARGET, ResetCameraTarget));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ScreenType>(EVENT_UNSET_CAMERA_TARGET, OnScreenClosed));

            // Closing any screen takes the same path as an explicit unset: the target is reset
            // only if that screen owns it.
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed", OnScreenClosed));

            // A bot model that finishes loading under a view other than the current one is hidden
            // again, see OnModelLoaded.
            _subscriptions.Add(CommandsStreams.Main.Subscribe<GameObject>("BotModelLoader.OnLoadingFinished", OnModelLoaded));

            // Переключения модели на экране сборки с учётом указанного UI элемента
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ScreenType, string, RectTransform>(EVENT_SET_ITEM_MODEL, OnSetItemModel));
        }

        private void GetCamera(Action<Camera> setCamera)
        {
            setCamera(Camera);
        }

        private void OnScreenClosed(ScreenType screen)
        {
            // Keeps a closing screen from tearing down the model that another screen has targeted
            // since.
            if (_lastScreenType == screen)
            {
                ResetCameraTarget();
            }
        }

        /// <summary>
        /// MB Method
        /// </summary>
        private void Start()
        {
            // Passing true makes GetComponentsInChildren also return controllers on inactive
            // objects.
            _views = GetComponentsInChildren<IScreenModelController>(true);
            foreach (var view in _views)
            {
                // Activating each root once before hiding it lets its components wake up;
                // afterwards only the current view is kept active.
                view.GameObject.SetActive(true);
                EnableRenderers(view.GameObject, false);
            }

            // Starts with no target, the camera off and every background hidden.
            ResetCameraTarget();
        }

        /// <summary>
        /// MB Method
        /// </summary>
        private void OnDestroy()
        {
            // The texture is detached from the camera before it goes back to the pool.
            _camera.targetTexture = null;
            ReleaseTexture();

            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnModelLoaded(GameObject model)
        {
            var viewRoots = new HashSet<Transform>(_views.Select(view => view.GameObject.transform));
            var currentRoot = _currentView != null ? _currentView.GameObject : null;

            // Walks up from the model's parent. At the first ancestor that is a view root other
            // than the current one, the model is deactivated and the walk stops. If only the
            // current root is an ancestor, the model stays as loaded.
            for (var trans = model.transform.parent; trans != null; trans = trans.parent)
            {
                if (viewRoots.Contains(trans))
                {
                    var setNotCurrent = trans.gameObject != currentRoot;
                    if (setNotCurrent)
                    {
                        EnableRenderers(model, false);
                        break;
                    }
                }
            }
        }

        private void ResetCameraTarget()
        {
            // ScreenType.Base with a null image disables the camera and releases the texture
            // without selecting a view.
            OnSetCameraTarget(null, ScreenType.Base);
            _backgrounds.ForEach(item => item.GameObject.SetActive(false));
        }

        /// <summary>
        /// Screen of the last target request, including Base after a reset; compared in
        /// OnScreenClosed.
        /// </summary>
        private ScreenType _lastScreenType;

        /// <summary>
        /// Подключить отображание модели в текствуру
        /// </summary>
        /// <param name="rawImage"></param>
        /// <param name="screenType"></param>
        private void OnSetCameraTarget(RawImage rawImage, ScreenType screenType)
        {
            _lastScreenType = screenType;
            // A screen with no matching controller leaves view null, which then counts as having
            // no target.
            var view = _views.Find(item => item.ScreenType == screenType);
            var viewRoot = view != null ? view.GameObject : null;

            // The previous view is deactivated and disposed first, even when the same screen is
            // set again.
            if (_currentView != null)
            {
                EnableRenderers(_currentView.GameObject, false);
                _currentView.Dispose();
            }

            Camera.enabled = rawImage != null && viewRoot != null;

            // Any texture from the previous target is returned to the pool before a new one is
            // made.
            ReleaseTexture();
            if (rawImage == null || viewRoot == null)
            {
                // Отключаем рендеринг камеры
                Camera.targetTexture = null;
                return;
            }
            view.Initialize(Camera);
            _currentView = view;

            // Включаем отображение модели на которую показывает камера
            EnableRenderers(_currentView.GameObject, true);

            // Only the backgrounds of this screen type are activated; all the others are turned
            // off.
            _backgrounds.ForEach(item => item.GameObject.SetActive(item.ScreenType == screenType));

            _rawImage = rawImage;

            // Disposing a creation still pending from an earlier call leaves only the latest
            // request scheduled.
            if (_createRenderTexture != null)
            {
                _createRenderTexture.Dispose();
            }

            // The closure reads _rawImage when it runs, not when it is built, so it uses the most
            // recently set image.
            Action setupAction = () =>
            {
                _texture = CameraTools.CreateRenderTexture(Camera, _rawImage);
            };
            _createRenderTexture = ScheduledActionFactory.CreateCurrentFrameAction(setupAction);

            CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleActionOnLateUpdate", _createRenderTexture);
        }

        private GameObject GetViewRoot(ScreenType screenType)
        {
            var viewController = _views.FirstOrDefault(view => view.ScreenType == screenType);
            return viewController != null ? viewController.GameObject : null;
        }

        /// <summary>
        /// Включаем или отключем весь рендец модели
        /// </summary>
        /// <param name="go"></param>
        /// <param name="enable"></param>
        private void EnableRenderers(GameObject go, bool enable)
        {
            // Toggles the whole object rather than single renderers, so its components stop along
            // with it.
            go.SetActive(enable);
        }

        /// <summary>
        /// Выключаем текстуру
        /// </summary>
        private void ReleaseTexture()
        {
            if (_texture != null)
            {
                Camera.targetTexture = null;
                Camera.enabled = false;

                Singleton<TexturesPool>.Instance.Release(ref _texture);
            }
        }

        /// <summary>
        /// Создать модель предмета (если он задан ), разместить её в 3D viewerey 
        /// </summary>
        /// <param name="screenType">Тип экрана</param>
        /// <param name="prefabPath">Путь к префабу UI подгружаемого предмета</param>
        /// <param name="uiPlaceholder">(опционально ) позиция UI объекта , для позиционирования 3d модельки на экран</param>
        private void OnSetItemModel(ScreenType screenType, string prefabPath, RectTransform uiPlaceholder)
        {
            // Requests for a screen without a view are dropped.
            var viewRoot = GetViewRoot(screenType);
            if (viewRoot == null)
            {
                return;
            }

            // Every existing child of the root is destroyed before the new model is requested, so
            // the root is empty while loading.
            viewRoot.transform.DestroyAllChilds(_ => true);

            var fullPath = prefabPath.GetFullResourcesPath();
            // Recorded before the asynchronous load so that Load can tell whether a newer request
            // has replaced this one.
            _lastPrefabPath = fullPath;

            // The bundle is named after the prefab file, without directory or extension.
            var bundleName = Path.GetFileNameWithoutExtension(fullPath);

            AssetsLoader.LoadAssetBundle(bundleName, (assetBundle) => Load(screenType, assetBundle, fullPath, uiPlaceholder));
        }

        private string _lastPrefabPath;

		private void Load(ScreenType screenType, AssetBundle assetBundle, string prefabPath, RectTransform uiPlaceholder)
        {
            // Stale callbacks are ignored. If A is requested and then B before A's bundle arrives,
            // A's callback finds B's path here and returns without instantiating.
            if (_lastPrefabPath != prefabPath)
            {
                return;
            }

            var viewRoot = GetViewRoot(screenType);

            // With a bundle, its first listed asset is used; without one, the prefab comes from
            // Resources.
            var prefab = assetBundle != null
                ? assetBundle.LoadAsset<GameObject>(assetBundle.GetAllAssetNames().First())
                : Resources.Load<GameObject>(prefabPath.GetResourcesPath());
            // Instantiated under the view root with worldPositionStays false, so it takes the
            // root's placement.
            var model = Instantiate(prefab, viewRoot.transform, false);

            // Only these two screens force the interface animator parameter to 1, and only on
            // models that have an Animator.
            if (screenType == ScreenType.PsiCapsuleUnit || screenType == ScreenType.PveDefeatLoading)
            {
                if (model.GetComponent<Animator>())
                {
                    var initializer = model.GetComponentAlways<MecanimAnimatorInitializer>();
                    initializer.IntParameters.Add(ANIMATOR_PARAMETER_INTERFACE_NAME, ANIMATOR_PARAMETER_INTERFACE_VALUE);
                    initializer.ApplyParameters();
                }
            }

            // The root, not the model, is the transform that the placeholder code moves.
            _transformForUiPlaceholder = viewRoot.transform;

            // Устанавливаем настройки позиции и модификаторов
            CommandsStreams.Main.OnNext("ScreenModelSettingsController.eventUpdateSettints", screenType, model);

            // Устанавливаем позицию модели на позицию UI placeholder если задано
            if (uiPlaceholder != null)
            {
                SetModelPlaceholder(uiPlaceholder);
            }

            // Paths accumulate until the set holds more than five. For example, with six distinct
            // paths stored, a seventh load clears the set, unloads unused assets and leaves only
            // its own path. Repeated paths do not grow the set.
            if (_loadedItemModels.Count > 5)
            {
                _loadedItemModels.Clear();
                Resources.UnloadUnusedAssets();
            }
            _loadedItemModels.Add(prefabPath);
        }

        /// <summary>
        /// UI element the view root was last aligned to, kept for the deferred position update.
        /// </summary>
        private RectTransform _modelPlaceholder;

        private void SetModelPlaceholder(RectTransform modelPlaceholder)
        {
            _modelPlaceholder = modelPlaceholder;
            UpdatePlaceholderPosition();
        }

        private void UpdatePlaceholderPosition()
        {
            // Does nothing unless the root, the placeholder and both cameras are all present when
            // the action runs.
            Action action = () =>
            {
                if (_transformForUiPlaceholder != null && _modelPlaceholder != null && _camera != null
                    && _uiCamera != null)
                {
                    var pos = _transformForUiPlaceholder.position;
                    var uiPosition = BotModelLoader.GetWorldPositionForUi(_transformForUiPlaceholder, 
                        _camera, _modelPlaceholder, _uiCamera);
                    // Only x follows the placeholder; y and z keep the root's current world
                    // position.
                    pos.x = uiPosition.x;
                    _transformForUiPlaceholder.position = pos;

                    // A VerticalPan on the root gets the new local position as its default, so it
                    // rests at the aligned spot.
                    var gameplayEffectReceiver = _transformForUiPlaceholder.GetComponent<VerticalPan>();
                    if (gameplayEffectReceiver != null)
                    {
                        gameplayEffectReceiver.DefaultPosition = _transformForUiPlaceholder.localPosition;
                    }
                }
            };
            var waitNextFrame = ScheduledActionFactory.CreateCurrentFrameAction(action);
            CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleActionOnLateUpdate", waitNextFrame);
        }
        #endregion

        #region KeyTypes

        /// <summary>
        /// Pairs a screen type with the background object shown for it, edited in the inspector.
        /// </summary>
        [Serializable]
        public class BackgroundSetting
        {
            public ScreenType ScreenType;

            public GameObject GameObject;
        }

        #endregion
    }
}
