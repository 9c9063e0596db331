/*
 * Loads a unit's prefab asynchronously through the ModelLoader base and rebuilds it as a
 * display-only model under this transform. A new root takes over the prefab's children and copies
 * of selected components, physics is stripped, and the whole hierarchy goes onto one layer. Load
 * progress is announced on the shared CommandsStreams.Main bus. A UI RectTransform placeholder can
 * be sent in, and a marker transform is then moved sideways at late update so it lines up with
 * that placeholder on screen. CompanionModelLoader picks which unit to show from the user's
 * companions and from selection events, and CompanionOfferModelLoader also swaps the animator
 * controller after each load.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using GamePlay;
using Network;
using ServerData;
using Yarx;
using Yarx.Subjects;
using UI.Screens.Common;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UI.Screens.FightPrepare
{
    public class BotModelLoader : ModelLoader 
    {
        private const string ANIMATOR_MENU_STATE = "Menu";

        public const string EVENT_MODEL_LOADING_FINISHED = "BotModelLoader.OnLoadingFinished";
        public const string EVENT_MODEL_LOADING_STARTED = "BotModelLoader.OnLoadingStarted";
        /// <summary>
        /// Publishing a RectTransform under this name sets the placeholder that
        /// TransformForUiPlaceholder is aligned to. It only has an effect while this component is
        /// enabled.
        /// </summary>
        public const string EVENT_SET_MODEL_PLACEHOLDER = "BotModelLoader.SetModelPlaceholder";

        /// <summary>
        /// Only the x of this transform's world position is changed during alignment; y and z keep
        /// their values.
        /// </summary>
        public Transform TransformForUiPlaceholder;
        [SerializeField] protected Camera _modelCamera;
        [SerializeField] private Camera _uiCamera;

        /// <summary>
        /// Holds the rebuilt display root, not the loaded prefab instance. OnLoaded sets it and
        /// DestroyModel clears it.
        /// </summary>
        protected GameObject _model { get; private set; }
        /// <summary>
        /// The unit last requested. ShowModel compares against it by reference, and OnBotLoaded
        /// reads it to pick the weapon prefab.
        /// </summary>
        private ServerData.Units _unit;
        private RectTransform _modelPlaceholder;
        private CompositeDisposable _subscriptions;

        protected override void OnEnable()
        {
            base.OnEnable();
            // The subscription lives only from OnEnable to OnDisable, so placeholder messages sent
            // while this component is disabled are not received.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<RectTransform>(EVENT_SET_MODEL_PLACEHOLDER, SetModelPlaceholder)
            };
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        protected void ShowModel(ServerData.Units unit, string prefabPath = null)
        {
            // A null unit, or the same unit object as the last request, is ignored so that
            // repeated calls don't start another load.
            if (unit == null || _unit == unit)
            {
                return;
            }
            // An explicit prefabPath takes precedence over the unit's base prefab path. _unit is
            // assigned only after the load has been started.
            AsyncLoad(prefabPath ?? unit.GetBasePrefabPath());
            _unit = unit;
        }

        protected override void DestroyModel()
        {
            base.DestroyModel();
            Destroy(_model);
            _model = null;
            // Clearing _unit lets the same unit be shown again after the model is destroyed.
            _unit = null;
        }

        /// <summary>
        /// Creates a root named like the loaded instance, with SendMaterialsToLight and
        /// MecanimEventBroadcaster added, and parents it under this loader without keeping world
        /// position. Children are moved first, then components are copied. The source must have an
        /// Animator, because AddCopyOfAnimator reads it without a null check. The other copies
        /// happen only when the source has that component.
        /// </summary>
        private GameObject ChangeParentAndSetupToShowing(GameObject instantiatedBot)
        {
            var go = new GameObject(instantiatedBot.name, typeof(SendMaterialsToLight), typeof(MecanimEventBroadcaster));
            go.transform.SetParent(transform, false);
            ChangeChildrenParents(instantiatedBot, go);
            AddCopyOfAnimator(instantiatedBot, go);
            AddCopyOfSceneModelSettings(instantiatedBot, go);
            Copy<AnimatorEventActivator>(instantiatedBot, go);
            Copy<AnimatorEventEffect>(instantiatedBot, go);
            Copy<PositionHolder>(instantiatedBot, go, (old, @new) =>
            {
                @new.Type = old.Type;
            });


            Copy<PlayerArmorPreview>(instantiatedBot, go, (old, @new) =>
            {
                @new.AnimatorController = old.AnimatorController;
            });
            // The old group's LODs are cleared before they are handed to the new group, so the
            // moved renderers are listed only by the new LODGroup.
            Copy<LODGroup>(instantiatedBot, go, (@old, @new) =>
            {
                @new.fadeMode = old.fadeMode;
                var lods = old.GetLODs();
                old.SetLODs(null);
                @new.SetLODs(lods);
            });

            EnableIsKinematicRigidbodies(go);
            // Every object in the new hierarchy is put on the layer named "Water".
            go.SetLayerRecursivley(LayerMask.NameToLayer("Water"));
            return go;
        }

        /// <summary>
        /// The steps run in this order. The new root is built and stripped, then the ChangeModel
        /// message carries both the old and the new root. Next the old root is destroyed and the
        /// base class and OnBotLoaded run. Listeners then get EVENT_MODEL_LOADING_FINISHED with the
        /// new root. Last, the original instance is destroyed.
        /// </summary>
        protected override void OnLoaded(GameObject model)
        {
            var oldModel = _model;
            _model = ChangeParentAndSetupToShowing(model);
            _model.RemoveComponentsInChildren<CharacterJoint>();
            _model.RemoveComponentsInChildren<Rigidbody>();
            _model.RemoveComponentsInChildren<Collider>(false);
            CommandsStreams.Main.OnNext("ActivityAnimationController.ChangeModel", oldModel, _model);
            if (oldModel != null)
            {
                Destroy(oldModel);
            }
            
            base.OnLoaded(_model);
            OnBotLoaded(_model);
            CommandsStreams.Main.OnNext(EVENT_MODEL_LOADING_FINISHED, _model);
            // By this point the loaded instance has given all its children to _model, so only its
            // own root object is destroyed here.
            Destroy(model);
            UpdatePlaceholderPosition();
        }

        /// <summary>
        /// Works on _model and _unit rather than the parameter. It gets a ScreenModelWeaponLoader
        /// on the root and initializes it with the current unit's weapon prefab.
        /// </summary>
        protected virtual void OnBotLoaded(GameObject model)
        {
            var weaponLoader = _model.GetComponentAlways<ScreenModelWeaponLoader>();
            weaponLoader.Initialize(_unit.WeaponPrefab);
        }

        private void EnableIsKinematicRigidbodies(GameObject bot)
        {
            foreach (var rb in bot.GetComponentsInChildren<Rigidbody>())
            {
                rb.isKinematic = true;
            }
        }

        private void AddCopyOfSceneModelSettings(GameObject source, GameObject destination)
        {
            var settings = source.GetComponent<ScreenModelViewSettings>();
            if (settings != null)
            {
                destination.AddComponent<ScreenModelViewSettings>().CopyFrom(settings);
            }
        }

        private void AddCopyOfAnimator(GameObject source, GameObject destination)
        {
            var outAnimator = destination.AddComponent<Animator>();
            var inAnimator = source.GetComponent<Animator>();
            outAnimator.runtimeAnimatorController = inAnimator.runtimeAnimatorController;
            outAnimator.avatar = inAnimator.avatar;
            // Fires the "Menu" trigger on the new Animator, which has just received the source's
            // controller and avatar.
            outAnimator.SetTrigger(ANIMATOR_MENU_STATE);
        }

        /// <summary>
        /// Does nothing when the source lacks T. Otherwise it adds a component matching the
        /// source's T to the destination and passes both components to the optional callback to
        /// copy fields.
        /// </summary>
        private void Copy<T>(GameObject source, GameObject destination, Action<T, T> copyCallback = null) where T : Component
        {
            var sourceComponent = source.GetComponent<T>();
            if (sourceComponent != null)
            {
                var destinationComponent = destination.AddComponent(sourceComponent);
                copyCallback.SafeInvoke(sourceComponent, destinationComponent);
            }
        }

        private void ChangeChildrenParents(GameObject childrenSource, GameObject newParent)
        {
            // i is incremented and then decremented each pass, so it stays 0. Each SetParent
            // removes child 0 from the source, which makes the loop move every child until
            // childCount reaches 0.
            for (int i = 0; i < childrenSource.transform.childCount; ++i, --i)
            {
                var childTrans = childrenSource.transform.GetChild(i);
                childTrans.SetParent(newParent.transform, false);
            }
        }

        protected override void SetAnchor(GameObject model)
        {
            // After the base sets Anchor, every SkinnedMeshRenderer under the model uses it as its
            // probe anchor. Without an Anchor the renderers are left unchanged.
            base.SetAnchor(model);
            if (Anchor == null)
            {
                return;
            }

            foreach (var smr in model.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                smr.probeAnchor = Anchor;
            }
        }

        private void SetModelPlaceholder(RectTransform modelPlaceholder)
        {
            _modelPlaceholder = modelPlaceholder;
            UpdatePlaceholderPosition();
        }

        /// <summary>
        /// Defers alignment to late update of the current frame through the scheduler bus. The
        /// action does nothing unless the marker, the placeholder and both cameras are all set.
        /// </summary>
        private void UpdatePlaceholderPosition()
        {
            Action action = () =>
            {
                if (TransformForUiPlaceholder != null &&
                    _modelPlaceholder != null &&
                    _modelCamera != null &&
                    _uiCamera != null)
                {
                    var position = TransformForUiPlaceholder.position;
                    position.x = GetWorldPositionForUi(TransformForUiPlaceholder, _modelCamera, _modelPlaceholder, _uiCamera).x;
                    TransformForUiPlaceholder.position = position;
                }
            };

            var scheduleAction = global::Common.Scheduler.ScheduledActionFactory.CreateCurrentFrameAction(action);
            CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleActionOnLateUpdate", scheduleAction);
        }

        /// <summary>
        /// Returns the point on the model camera's ray through the UI element's screen position
        /// that lies at the model's depth along the camera's forward axis.
        /// </summary>
        public static Vector3 GetWorldPositionForUi(Transform model, Camera modelCamera, RectTransform ui, Camera uiCamera)
        {
            var modelRt = modelCamera.targetTexture;
            // A render texture changes the pixel space, so screen points are scaled by texture
            // width over screen width. For example, a 960-wide texture on a 1920-wide screen gives
            // 0.5, and UI point (1500, 400) becomes (750, 200).
            var scale = modelRt == null ? 1f : (float)modelRt.width / Screen.width;
            var uiPoint = RectTransformUtility.WorldToScreenPoint(uiCamera, ui.position);
            var viewportRay = modelCamera.ScreenPointToRay(uiPoint * scale);
            // The depth is the model's distance from the ray origin, measured along the camera's
            // forward direction only.
            var viewportRayDepth = Vector3.Project(model.position - viewportRay.origin, modelCamera.transform.forward).magnitude;
            var angle = Vector3.Angle(modelCamera.transform.forward, viewportRay.direction);
            // Dividing by the cosine of the angle between the ray and forward converts forward
            // depth into distance along the ray. For example, depth 10 at 60 degrees gives 20
            // units along the ray.
            var position = viewportRay.origin + viewportRay.direction * viewportRayDepth / Mathf.Cos(Mathf.Deg2Rad * angle);
            return position;
        }
    }

    /// <summary>
    /// Chooses which companion's bot unit to show, from list selections, load requests on the bus,
    /// and changes to the user's equipped companion or companion list. When _onlyEquipped is set,
    /// any requested companion is replaced by the equipped one (or else the first owned one), and
    /// destroy requests are ignored. Requests that arrive while the object is inactive are kept and
    /// shown on the next enable.
    /// </summary>
    public class CompanionModelLoader : BotModelLoader
    {
        public const string EVENT_LOAD_COMPANION_MODEL = "CompanionModelLoader.loadCompanionModel";
        public const string EVENT_DESTROY_COMPANION_MODEL = "CompanionModelLoader.destroyCompanionModel";
        [SerializeField] private bool _onlyEquipped;

        /// <summary>
        /// This field is separate from the base class's private field of the same name. It spans
        /// Start to OnDestroy, so these handlers keep listening while the component is disabled.
        /// </summary>
        private CompositeDisposable _subscriptions;
        private ServerSide.UserInfo _userInfo;
        private ServerSide.UserInfoComponents.CompanionInfo _shownCompanion;
        private ServerSide.UserInfoComponents.CompanionInfo _lastNotShownCompanion;

        private void Start()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<ServerSide.UserInfoComponents.CompanionInfo>("CompanionItemInList.selected", ShowCompanion),
                CommandsStreams.Main.Subscribe(EVENT_DESTROY_COMPANION_MODEL, OnDestroyCompanionModel)
            };
            // Asks for the user info through a callback. OnGetUserInfo adds the remaining
            // subscriptions once the user info arrives.
            CommandsStreams.Main.OnNext("AuthServerBehaviour.getUserInfo", new Action<ServerSide.UserInfo>(OnGetUserInfo));
        }

        private void OnDestroyCompanionModel()
        {
            if (!_onlyEquipped)
            {
                DestroyModel();
            }
        }

        private void OnDestroy()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (_lastNotShownCompanion != null)
            {
                ShowCompanion(_lastNotShownCompanion);
                _lastNotShownCompanion = null;
            }
        }

        protected override void DestroyModel()
        {
            base.DestroyModel();
            _shownCompanion = null;
        }

        private void OnGetUserInfo(ServerSide.UserInfo userInfo)
        {
            // Receiving the same UserInfo object again is ignored, so its streams are not
            // subscribed twice.
            if (_userInfo == userInfo)
            {
                return;
            }
            _userInfo = userInfo;
            _subscriptions.Add(userInfo.CompanionId.Subscribe(OnUpdateCompanion));
            _subscriptions.Add(userInfo.Companions.Subscribe(OnCompanionsUpdated));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<GameObject>(EVENT_MODEL_LOADING_FINISHED, OnModelLoaded));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ServerSide.UserInfoComponents.CompanionInfo>(EVENT_LOAD_COMPANION_MODEL, ShowCompanion));
        }

        protected virtual void OnCompanionsUpdated(ReactiveListCommand command, ServerSide.UserInfoComponents.CompanionInfo[] companionInfos)
        {
            ShowCompanion(_userInfo.GetEquippedCompanion());
        }

        private void OnUpdateCompanion(int companionId)
        {
            // An id of -1 shows nothing and keeps the current model.
            if (companionId != -1)
            {
                ShowCompanion(_userInfo.GetEquippedCompanion());
            }
        }

        private void ShowCompanion(ServerSide.UserInfoComponents.CompanionInfo companionInfo)
        {
            if (companionInfo == null)
            {
                return;
            }
            // While inactive, only the latest request is remembered; OnEnable shows it and clears
            // it.
            if (!gameObject.activeInHierarchy)
            {
                _lastNotShownCompanion = companionInfo;
                return;
            }
            if (_onlyEquipped)
            {
                var userInfo = ServerSide.UserInfo.GetUserInfo();
                companionInfo = userInfo.GetEquippedCompanion() ??
                                userInfo.Companions.FirstOrDefault();
            }
            // This compares by reference against the shown companion. ShowModel then also skips
            // the load if the unit object is the same one.
            if (_shownCompanion != companionInfo && companionInfo != null)
            {
                _shownCompanion = companionInfo;
                ShowModel(companionInfo.ItemCompanion.Bot.Unit);
            }
        }

        protected virtual void OnModelLoaded(GameObject botObject)
        {
            var companionAtBase = botObject.GetComponentAlways<UI.Screens.CompanionsProfile.CompanionAtBase>();
        }
    }

    /// <summary>
    /// After the base load, replaces the root Animator's controller with the one held by the copied
    /// PlayerArmorPreview, provided the root has both components.
    /// </summary>
    public class CompanionOfferModelLoader : CompanionModelLoader
    {
        protected override void OnLoaded(GameObject model)
        {
            base.OnLoaded(model);
            var animator = _model.GetComponent<Animator>();
            var armorPreview = _model.GetComponent<PlayerArmorPreview>();
            if (animator != null && armorPreview != null)
            {
                Debug.LogWarning("updated", animator);
                Debug.LogWarning($"{_model.name}", _model);
                animator.runtimeAnimatorController = armorPreview.AnimatorController;
            }
        }

        /// <summary>
        /// Left empty, so changes to the companion list don't call ShowCompanion for this loader.
        /// </summary>
        protected override void OnCompanionsUpdated(ReactiveListCommand command,
            ServerSide.UserInfoComponents.CompanionInfo[] companionInfos)
        {
        }
    }
}
