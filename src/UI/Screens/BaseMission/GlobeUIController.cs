/*
 * Runs an interactive 3D globe that its own camera renders into a RawImage. It builds point views
 * from storage and user data, animates the globe between the base globe's on-screen spot and a
 * viewport anchor when shown or hidden, and turns pointer input into taps, drags and automatic
 * snapping to the nearest point. Commands arrive as named events on CommandsStreams.Main,
 * subscribed in OnEnable. Selecting a point opens an info screen picked from per-type tables built
 * in Start, and a fight request is routed to mission, terror, mine, pvp or citadel screens.
 * Coroutines share _rotation, _selectedPoint, _points and the show, transition and input flags.
 * Unity calls OnEnable before Start, so on first activation the user-data subscriptions are
 * deferred to UpdateData, which waits for storage and auth.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using BaseScene;
using Common;
using GamePlay;
using ServerData;
using static ServerData.GlobePoints;
using ServerSide;
using ServerSide.Time;
using ServerSide.UserInfoComponents;
using static ServerSide.UserInfoComponents.TerrorInfo;
using UI.Screens.BaseMission;
using UI.Screens.Common;
using UI.Screens.FightPrepare.Assault;
using UI.Screens.FightPrepare.Coop;
using UI.Screens.FightPrepare.Transition;
using UI.Screens.Globe;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Yarx;
using Object = UnityEngine.Object;
using Yarx.Subjects;

namespace UI.Screens.BaseMission
{
    public class GlobeUIController : MonoBehaviour, IPointController
    {
        /// <summary>
        /// Prefab list handed to each new MinePointProvider when the mine point container is
        /// created once user info is available.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("_minePoints")]
        private List<MinePointPrefab> _minePointPrefabs = new List<MinePointPrefab> {};

        /// <summary>
        /// Prefab lookup table searched by point type in GetPointPrefab for every type except
        /// terror.
        /// </summary>
        [SerializeField]
        private PointItem[] _pointItems;

        /// <summary>
        /// Terror prefabs keyed by complexity. GetPointPrefab takes the first entry whose
        /// TerrorLevel equals the terror's complexity, and LINQ First throws if none matches.
        /// </summary>
        [SerializeField]
        private TerrorPointItem[] _terrorPointItems;

        /// <summary>
        /// Prefab passed to StashesGlobePoints when user info becomes available.
        /// </summary>
        [SerializeField]
        private GameObject _stashPoint;

        /// <summary>
        /// Prefab passed to EnemyBasesGlobePoints together with the user's enemy base points.
        /// </summary>
        [SerializeField]
        private GameObject _enemyBasePoint;

        /// <summary>
        /// Receives the base point view and the mine, stash and failed terror containers so it can
        /// place drones between them.
        /// </summary>
        [SerializeField]
        private FlyingDronesController _flyingDronesController;

        /// <summary>
        /// Prefab used for a terror point whose distance exceeds the current helicopter range.
        /// </summary>
        [SerializeField]
        private GameObject _inactivePoint;
        
        /// <summary>
        /// Parent of every point view. Rotating it by _rotation turns the selected point toward the
        /// camera.
        /// </summary>
        [SerializeField]
        private GameObject _globe;

        /// <summary>
        /// Moved and scaled by Transition during show, hide and zoom. Start deactivates it and Show
        /// reactivates it.
        /// </summary>
        [SerializeField]
        private GameObject _root;

        /// <summary>
        /// Camera that renders the globe, either into _texture or not at all. It is also used for
        /// raycasts and viewport projection.
        /// </summary>
        [SerializeField]
        private Camera _camera;

        /// <summary>
        /// Scene camera used to find where the base globe appears on screen, so the hidden globe
        /// can start from that spot.
        /// </summary>
        [SerializeField]
        private Camera _mainCamera;

        /// <summary>
        /// Its rotation is reset to BaseGlobeRotation at the start of every Transition.
        /// </summary>
        [SerializeField]
        private GameObject _orangeGlobe;
        
        /// <summary>
        /// Seconds without input after a drag before the globe snaps back to the selected point.
        /// </summary>
        [SerializeField]
        private float _returnTime = 1f;

        /// <summary>
        /// While dragging, if the nearest point's rotation distance drops below this value, that
        /// point's info screen is opened.
        /// </summary>
        [SerializeField]
        private float _showingScreenDistance = 10f;

        /// <summary>
        /// After a drag is released, a nearest point closer than this rotation distance becomes the
        /// new selection and is snapped to.
        /// </summary>
        [SerializeField]
        private float _autoMoveDistance = 20f;

        /// <summary>
        /// Viewport coordinates (0..1) of the globe's centre once fully shown.
        /// </summary>
        [SerializeField]
        private Vector2 _anchor = new Vector2(0.75f, 0.5f);

        /// <summary>
        /// Width factor for the shown globe. GetFinishPosition multiplies it by 0.25 viewport units
        /// before measuring.
        /// </summary>
        [SerializeField]
        private float _widthScale = 1f;

        /// <summary>
        /// Duration of the show and hide transitions. Its inverse also sets the animator's
        /// TransitionSpeed.
        /// </summary>
        [SerializeField]
        private float _transitionTime = 0.5f;

        /// <summary>
        /// Multiplier applied to touch deltas after they are converted to inches. It affects
        /// rotation speed and the drag threshold.
        /// </summary>
        [SerializeField]
        private float _sensitivity = 1f;

        /// <summary>
        /// Duration of the zoom-in before a fight screen opens, and of the zoom-out when the globe
        /// becomes visible again.
        /// </summary>
        [SerializeField]
        private float _pointZoomTime = 0.1f;

        /// <summary>
        /// Scale factor for the zoomed-in finish position. For example, 1.3 makes the measured
        /// width 0.25 × _widthScale × 1.3.
        /// </summary>
        [SerializeField]
        private float _pointZoomScale = 1.3f;

        /// <summary>
        /// Crosshair animator. Its "color" integer is set from CrosshairType values by
        /// UpdateTargetAnimator.
        /// </summary>
        [SerializeField]
        private Animator _targetAnimator;

        [SerializeField]
        private Animator _ringsAnimator;
        
        /// <summary>
        /// Receives the helicopter range as a fraction and is turned to match the base point's
        /// rotation.
        /// </summary>
        [SerializeField]
        private HelicopterRadiusEffect _helicopterRadius;
        
        /// <summary>
        /// Built from _points in OnEnable (after Start) and in UpdateData, and disposed in
        /// OnDisable. Its presence tells OnEventShowLastFightPointAfterLoading whether points are
        /// ready to focus.
        /// </summary>
        private GlobeInitialPointProvider _initialPointProvider;

        /// <summary>
        /// Command-stream subscriptions for the enabled lifetime. UpdateData may add the
        /// UserInfoReceived subscription to it.
        /// </summary>
        private CompositeDisposable _subscriptions;
        /// <summary>
        /// Subscriptions to the user's terror points, helicopter, missions and distance.
        /// AddSubcriptions replaces it and OnDisable disposes it.
        /// </summary>
        private CompositeDisposable _subscriptions1;

        /// <summary>
        /// Resolves the base globe lazily and caches it: first a loaded GlobeView, otherwise an
        /// object tagged BaseGlobeUI. A destroyed Unity object compares equal to null, so the
        /// lookup runs again after the cached object is destroyed.
        /// </summary>
        public GameObject BaseGlobe
        {
            get
            {
                if (_baseGlobe != null)
                {
                    return _baseGlobe;
                }
                var fountingBaseGlobe = Utils.FindLoadedObjectOfType<GlobeView>();
                if (fountingBaseGlobe != null)
                {
                    _baseGlobe = fountingBaseGlobe.gameObject;
                }
                else
                {
                    _baseGlobe = GameObject.FindGameObjectWithTag("BaseGlobeUI");
                }
                return _baseGlobe;
            }
        }

        /// <summary>
        /// Falls back to a fixed world position when no base globe can be found, so
        /// GetStartPosition always has a point to project.
        /// </summary>
        public Vector3 BaseGlobePosition
        {
            get
            {
                return BaseGlobe != null ? BaseGlobe.transform.position : new Vector3(230.8f, 201f, 195.45f);
            }
        }

        /// <summary>
        /// Falls back to this controller's own rotation when no base globe exists.
        /// </summary>
        public Quaternion BaseGlobeRotation
        {
            get
            {
                return BaseGlobe != null ? BaseGlobe.transform.rotation : transform.rotation;
            }
        }

        /// <summary>
        /// View currently targeted by the crosshair, compared by reference with entries of _points.
        /// It is null before anything is chosen and after hide.
        /// </summary>
        private GameObject _selectedPoint;

        /// <summary>
        /// Rented from TexturesPool in SetImage and returned on hide, disable and visibility off.
        /// Its width also defines GetRatio.
        /// </summary>
        private RenderTexture _texture;

        /// <summary>
        /// Upper pitch limit for NormolizeRotation. The lower limit is the literal -89.
        /// </summary>
        public const float MAX_VERTICAL_DEGREE = 89f;
        /// <summary>
        /// Builds the object handed to a point's screen. It receives the point data and the view
        /// transform.
        /// </summary>
        private delegate object ContextGetter(GlobePoints point, Transform pointTransform);
        private delegate ScreenType ScreenTypeGetter(GlobePoints point);

        /// <summary>
        /// Chooses the screen OnSelect opens for each point type. Only mines depend on live state
        /// (attacked or not).
        /// </summary>
        private Dictionary<GlobePoints.TypeE, ScreenTypeGetter> _screenTypes;

        /// <summary>
        /// Chooses the context object for each point type. Types missing from either table make
        /// OnSelect stop without opening a screen.
        /// </summary>
        private Dictionary<GlobePoints.TypeE, ContextGetter> _contextGetters;

        /// <summary>
        /// Mine, stash, enemy base and failed-terror containers exist only after user info has been
        /// received. Mission points are created in Start.
        /// </summary>
        private MineGlobePoints _minePoints;
        private StashesGlobePoints _stashPoints;
        private EnemyBasesGlobePoints _enemyBasesPoints;
        private FailedTerrorGlobePoints _failedTerrorPoints;
        private FakeFailedTerrorPointController _fakeFailedTerrorPoints;
        private MissionPoints _missionPoints;

        /// <summary>
        /// Context of the last screen opened by OnSelect. IsSameScreenOpened uses it to tell
        /// whether a newly selected point would reopen the same content.
        /// </summary>
        private object _prevContext;
        /// <summary>
        /// Pending request to focus the last fight. TryFocusOnLast consumes it once and sets it
        /// back to null.
        /// </summary>
        private LastFightInfo? _lastFightInfo;

        /// <summary>
        /// Current globe orientation in degrees (x yaw, y pitch). A point faces the camera when
        /// _rotation equals minus that point's Rotation.
        /// </summary>
        private Vector2 _rotation;
        /// <summary>
        /// Multiplies the measured projected width in GetScale to give the root's uniform scale.
        /// </summary>
        public const float GLOBE_SCALE = 0.3125f;
        /// <summary>
        /// World-space width offset used to measure how large the base globe appears when computing
        /// the start scale.
        /// </summary>
        public const float BASE_GLOBE_SCALE = 0.715f;
        /// <summary>
        /// Set through the GlobeScreen.touchState command. IsThereInput reports nothing while it is
        /// false.
        /// </summary>
        private bool _touchState;
        /// <summary>
        /// True only during ZoomToPoint, so drags cannot move the globe while it zooms in.
        /// </summary>
        private bool _isInputDisabled;

        /// <summary>
        /// _isShowed and _isTransition gate OnGlobeShow and OnGlobeHide. _isZoomed makes
        /// OnGlobeVisible start its return from the zoomed scale.
        /// </summary>
        private bool _isShowed;
        private bool _isCitadelShown;
        private bool _isTransition;
        private bool _isZoomed;

        private GameObject _baseGlobe;
        /// <summary>
        /// Handle to the running snap animation. GoToPoint stops any previous one first, so only
        /// one snap runs at a time.
        /// </summary>
        private Coroutine _goToPointCoroutine;
        /// <summary>
        /// Command names other components publish or subscribe to, so that they can drive or
        /// observe the globe.
        /// </summary>
        public const string EVENT_REFRESH_STATE = "GlobeUIController.refreshState";
        public const string EVENT_GLOBE_VISIBLE = "GlobeUIController.globeVisible";
        public const string EVENT_GLOBE_SHOW = "GlobeUIController.globeShow";
        public const string EVENT_GLOBE_SHOWED = "GlobeUIController.globeShowed";
        public const string EVENT_GLOBE_HIDE = "GlobeUIController.globeHide";
        public const string EVENT_GLOBE_HIDDEN = "GlobeUIController.globeHidden";
        public const string EVENT_SET_RAW_IMAGE = "GlobeUIController.eventSetRawImage";
        public const string EVENT_GET_CAMERA = "GlobeUIController.getCamera";
        public const string EVENT_GET_SELECTED_POINT = "GlobeUIController.getSelectGlobePoint";
        public const string EVENT_SHOW_LAST_FIGHT_POINT_AFTER_LOADING = "GlobeUIController.EventShowLastFightPointAfterLoading";
        public const string EVENT_UPDATE_TARGET_COLOR = "GlobeUIController.EventUpdateTargetColor";
        public const string EVENT_SELECT_MINE_POINT = "GlobeUIController.EventSelectMinePoint";

        /// <summary>
        /// Tables are filled here rather than in a field initializer, and OnEnable checks
        /// _screenTypes for null to detect that Start has not yet run.
        /// </summary>
        private void Start()
        {
            _screenTypes = new Dictionary<GlobePoints.TypeE, ScreenTypeGetter>
            {
                {GlobePoints.TypeE.terrorFake, GetDefaultScreenType},
                {GlobePoints.TypeE.mission, GetDefaultScreenType},
                {GlobePoints.TypeE.terror, GetDefaultScreenType},
                {GlobePoints.TypeE.stash, GetDefaultScreenType},
                {GlobePoints.TypeE.blakeBase, GetDefaultScreenType},
                {GlobePoints.TypeE.dailyBonuses, GetDefaultScreenType},
                {GlobePoints.TypeE.citadel, GetDefaultScreenType},
                {GlobePoints.TypeE.pvp, GetDefaultScreenType},
                {GlobePoints.TypeE.terrorFailed, GetDefaultScreenType},
                {GlobePoints.TypeE.enemyBase, GetDefaultScreenType},
                {GlobePoints.TypeE.mine, GetMineScreen}
            };
            _contextGetters = new Dictionary<GlobePoints.TypeE, ContextGetter>
            {
                {GlobePoints.TypeE.terrorFake, GetFakeTerrorContext},
                {GlobePoints.TypeE.mission, GetMissionContext},
                {GlobePoints.TypeE.terror, GetDefaultContext},
                {GlobePoints.TypeE.mine, GetDefaultContext},
                {GlobePoints.TypeE.stash, GetDefaultContext},
                {GlobePoints.TypeE.blakeBase, GetDefaultContext},
                {GlobePoints.TypeE.dailyBonuses, GetDefaultContext},
                {GlobePoints.TypeE.citadel, GetCitadelContext},
                {GlobePoints.TypeE.pvp, GetDefaultContext},
                {GlobePoints.TypeE.terrorFailed, GetDefaultContext},
                {GlobePoints.TypeE.enemyBase, GetDefaultContext}
            };

            // The mission container gets the mission prefab from _pointItems and a back reference
            // used to add and destroy views.
            _missionPoints = new MissionPoints(GetPointPrefab(GlobePoints.TypeE.mission, null, null), this);
            // The globe stays hidden until a Show request arrives.
            _root.SetActive(false);
            // Loads the initial points asynchronously, and with focus=true any pending last-fight
            // focus is applied at the end.
            StartCoroutine(UpdateData(true));
            UpdateDailyQuestAndPvpPoints();
        }

        /// <summary>
        /// Looks up the terror of the last fight by its MissionId. If storage has no such terror it
        /// logs a warning and falls back to the plain point context.
        /// </summary>
        private object GetFakeTerrorContext(GlobePoints point, Transform pointTransform)
        {
            Storage storage = Storage.GetStorage();
            LastFightInfo lastFightInfo = LastFightInformation.LoadFightInfo();
            int id = lastFightInfo.MissionId;
            if (!storage.Terrors.ContainsKey(id))
            {
                Debug.LogWarning("Cant find terror for fake point");
                return GetDefaultContext(point, pointTransform);
            }
            Terror terror = storage.Terrors[id];
            return Utils.WrapToContext(terror, point, pointTransform);
        }

        /// <summary>
        /// Attacked mines open MineUnderAttack. All other mines open MineInfo.
        /// </summary>
        private ScreenType GetMineScreen(GlobePoints point)
        {
            MinesServerInformations mineServerInformations = UserInfo.GetUserInfo().Mines;
            MineInfo mine = mineServerInformations.UserPointByGlobePointId[point.Id];
            return mine.AttackInformation.IsAttacked.CurrentValue ? ScreenType.MineUnderAttack : ScreenType.MineInfo;
        }

        /// <summary>
        /// The citadel screen receives only the citadel mission, not the point or its transform.
        /// </summary>
        private object GetCitadelContext(GlobePoints point, Transform pointtransform)
        {
            return Utils.WrapToContext(ServerData.Storage.GetStorage().CitadelSettings.Mission);
        }

        /// <summary>
        /// Runs on every activation. After Start it also re-subscribes to user data and rebuilds
        /// the initial point provider, because OnDisable disposed both.
        /// </summary>
        public void OnEnable()
        {
            // Cleared so the first selection after enabling is never treated as the screen already
            // open.
            _prevContext = null;
            _isInputDisabled = false;
            // Resets the crosshair and broadcasts the value so listeners start from the default
            // state.
            UpdateTargetAnimator((int)CrosshairType.Default);
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<bool>(EVENT_GLOBE_VISIBLE, OnGlobeVisible),
                CommandsStreams.Main.Subscribe<int>(EVENT_GLOBE_SHOW, OnGlobeShow),
                CommandsStreams.Main.Subscribe(EVENT_GLOBE_HIDE, OnGlobeHide),
                CommandsStreams.Main.Subscribe(EVENT_REFRESH_STATE, RefreshState),
                CommandsStreams.Main.Subscribe<RawImage>(EVENT_SET_RAW_IMAGE, SetImage),
                CommandsStreams.Main.Subscribe<GlobePoints, Transform>("GlobePoint.selectPoint", OnSelect),
                CommandsStreams.Main.Subscribe<Action<Camera, Vector3, float>>(EVENT_GET_CAMERA, GetCamera),
                CommandsStreams.Main.Subscribe<GlobePoints>("GlobePoint.fight", OnFight),
                CommandsStreams.Main.Subscribe<Action<GlobePoint>>(EVENT_GET_SELECTED_POINT, OnGetSelectedPoint),
                CommandsStreams.Main.Subscribe<bool>("GlobeScreen.touchState", OnChangeTouchState),
                CommandsStreams.Main.Subscribe<LastFightInfo>(EVENT_SHOW_LAST_FIGHT_POINT_AFTER_LOADING, OnEventShowLastFightPointAfterLoading),
                CommandsStreams.Main.Subscribe<int>(EVENT_SELECT_MINE_POINT, TrySelectMinePoint),

                UserInfo.GetUserInfo().PvpChallenge.IsActive.Subscribe(_ => UpdateDailyQuestAndPvpPoints()),
            };
            if (_screenTypes != null)
            {
                AuthServer authServer = AuthServer.Get();
                // User-data subscriptions need received user info. Otherwise UpdateData's
                // OnUserInfoReceived path sets them up.
                if (authServer != null && authServer.UserInfoReceived.CurrentValue)
                {
                    AddSubcriptions(authServer.UserInfo.CurrentValue);
                }
                _initialPointProvider = new GlobeInitialPointProvider(_points);
            }
        }

        /// <summary>
        /// Re-selects the current point one frame later, re-applying its selection and crosshair.
        /// </summary>
        private void RefreshState()
        {
            if (_selectedPoint != null)
            {
                StartCoroutine(SelectCurrentPoint());
            }
        }

        /// <summary>
        /// Snaps to the mine's view over 0.2 s with sound. Nothing happens when the mine id has no
        /// view.
        /// </summary>
        private void TrySelectMinePoint(int mineId)
        {
            GlobePoint point = _minePoints.GetGlobePoint(mineId);
            if (point != null)
            {
                GoToPoint(point.gameObject, 0.2f);
            }
        }

        /// <summary>
        /// Clears the selection so the focused point takes over. If points are not built yet,
        /// UpdateData applies the stored info later.
        /// </summary>
        private void OnEventShowLastFightPointAfterLoading(LastFightInfo lastFightInfo)
        {
            _lastFightInfo = lastFightInfo;
            _selectedPoint = null;
            if (_initialPointProvider != null)
            {
                TryFocusOnLast(Storage.GetStorage(), UserInfo.GetUserInfo());
            }
        }

        private void OnGetIsShowed(Action<bool> action)
        {
            action(_isShowed);
        }

        /// <summary>
        /// Answers through the callback with the selected view's GlobePoint, or null when nothing
        /// is selected.
        /// </summary>
        private void OnGetSelectedPoint(Action<GlobePoint> getGlobePoint)
        {
            getGlobePoint(_selectedPoint != null ? _selectedPoint.GetComponent<GlobePoint>() : null);
        }

        /// <summary>
        /// Stores the flag that IsThereInput requires before any pointer input counts.
        /// </summary>
        private void OnChangeTouchState(bool state)
        {
            _touchState = state;
        }

        /// <summary>
        /// Releases rendering and subscription resources and removes terror views. The point
        /// containers live on until OnDestroy.
        /// </summary>
        public void OnDisable()
        {
            Singleton<TexturesPool>.Instance.Release(ref _texture);
            Utils.DisposeAndSetNull(ref _subscriptions);
            Utils.DisposeAndSetNull(ref _subscriptions1);
            Utils.DisposeAndSetNull(ref _initialPointProvider);
            // Keys are copied to an array because UnsubscribeFromTerrorPoints removes entries from
            // the dictionary while it iterates.
            UnsubscribeFromTerrorPoints(_terrorPointsSubscriptions.Keys.ToArray());
        }

        /// <summary>
        /// Returns the game behind a point: the mission from the mission container, or for terror
        /// points the storage Terror referenced by the user's terror point with the same id.
        /// Returns null when the user has no such terror point.
        /// </summary>
        private ILocalGame GetLocalGame(GlobePoints data)
        {
            ILocalGame game = _missionPoints.GetMissionAtGlobePoint(data);
            if (data.GetCurrentType() != GlobePoints.TypeE.terror)
            {
                return game;
            }

            UserInfo userInfo = UserInfo.GetUserInfo();
            Point point = userInfo.TerrorInfo.Points.FirstOrDefault(p => p.PointId == data.Id);
            if (point == null)
            {
                return null;
            }

            int terrorId = point.TerrorId;
            game = Storage.GetStorage().Terrors[terrorId];
            return game;
        }

        /// <summary>
        /// Preloads bot models for terror and attacked mine fights, then opens the point's info
        /// screen unless an equivalent one is already open.
        /// </summary>
        private void OnSelect(GlobePoints data, Transform pointTransform)
        {
            if (data.GetCurrentType() == GlobePoints.TypeE.terror)
            {
                UserInfo userInfo = UserInfo.GetUserInfo();
                Storage storage = Storage.GetStorage();

                // LINQ First throws unless the user has a terror point with this id.
                Point point = userInfo.TerrorInfo.Points.First((p) => p.PointId == data.Id);
                Terror terror = storage.Terrors[point.TerrorId];
                // FightIndex is stored 1-based, while CurrentTerrorFightIndex is 0-based.
                userInfo.CurrentTerrorFightIndex = point.FightIndex - 1;
                Units leader = BotsHelper.GetLeader(terror);
                CommandsStreams.Main.OnNext("TerrorAssaultBotsPreloader.PreloadLeaderModel", leader);
                CommandsStreams.Main.OnNext("TerrorAssaultBotsPreloader.PreloadMinionModels", terror.Fraction.SupportUnit);
            }

            if (data.GetCurrentType() == GlobePoints.TypeE.mine)
            {
                UserInfo userInfo = UserInfo.GetUserInfo();
                Storage storage = Storage.GetStorage();

                MineInfo mineInfo = userInfo.Mines.UserPointByGlobePointId[data.Id];
                if (mineInfo.AttackInformation.IsAttacked.CurrentValue)
                {
                    MineFights mineFight = storage.MineFights[mineInfo.AttackInformation.MineFightId];
                    Units leader = BotsHelper.GetLeader(mineFight);
                    CommandsStreams.Main.OnNext("TerrorAssaultBotsPreloader.PreloadLeaderModel", leader);
                    // Minion preloading is skipped for mine fights without a fraction. The leader
                    // is still preloaded.
                    if (mineFight.Fraction != null) {
                        CommandsStreams.Main.OnNext("TerrorAssaultBotsPreloader.PreloadMinionModels", mineFight.Fraction.SupportUnit);
                    }
                    
                }
            }

            // Compares against the screens that are open and the context opened previously.
            if (IsSameScreenOpened(data, pointTransform))
            {
                return;
            }

            // Asks UIManager, through the command stream, to go to GlobeScreen before the info
            // screen is opened.
            CommandsStreams.Main.OnNext("UIManager.EventGoToScreenWithType", ScreenType.GlobeScreen);

            GlobePoints.TypeE pointType = data.GetCurrentType();
            if (!_screenTypes.ContainsKey(pointType) || !_contextGetters.ContainsKey(pointType))
            {
                return;
            }

            // Screen type and context come from the per-type tables. For a mine, the screen
            // depends on whether it is under attack right now.
            ScreenType screenType = _screenTypes[pointType](data);
            object context = _contextGetters[pointType](data, pointTransform);
            UIManager.OpenScreen(screenType, context, false);
            // Remembered so the next selection of the same content does not reopen the screen.
            _prevContext = context;
        }

        /// <summary>
        /// Reads the opened-screens list through a callback passed in OnNext. The result counts
        /// only if the handler calls back before OnNext returns; otherwise the answer stays false.
        /// </summary>
        private bool IsSameScreenOpened(GlobePoints data, Transform pointTransform)
        {
            bool sameScreenOpened = false;
            GlobePoints.TypeE pointType = data.GetCurrentType();
            CommandsStreams.Main.OnNext("UIManager.getOpenedScreens", (Action<List<ScreenType>>) delegate(List<ScreenType> openedScreens)
            {
                sameScreenOpened = openedScreens.Contains(_screenTypes[pointType](data));
            });

            if (!sameScreenOpened)
            {
                return sameScreenOpened;
            }

            // Without a previous context, or with an unmapped type, any open screen of this type
            // counts as the same.
            if (_prevContext == null || !_screenTypes.ContainsKey(pointType) || !_contextGetters.ContainsKey(pointType))
            {
                return sameScreenOpened;
            }

            // A fresh context is built for the current point only to extract its GlobePoints for
            // comparison.
            object context = _contextGetters[pointType](data, pointTransform);
            GlobePoints prevPoint = _prevContext.GetFromContext<GlobePoints>();
            GlobePoints currentPoint = context.GetFromContext<GlobePoints>();

            if (prevPoint == null || currentPoint == null)
            {
                return sameScreenOpened;
            }
            // Mission, terror and enemy base points count as the same when their games share an
            // id. For example, two points of one mission keep the screen. Mine, stash and
            // failed-terror points need the same point id. Other types (daily bonuses, pvp and so
            // on) always count as the same while their screen is open.
            switch (pointType)
            {
                case GlobePoints.TypeE.mission:
                case GlobePoints.TypeE.terror:
                case GlobePoints.TypeE.enemyBase:
                    ILocalGame prevGame = GetLocalGame(prevPoint);
                    ILocalGame game = GetLocalGame(currentPoint);
                    if (prevGame == null || game == null || prevGame.GetId() != game.GetId())
                    {
                        sameScreenOpened = false;
                    }

                    break;
                case GlobePoints.TypeE.mine:
                case GlobePoints.TypeE.stash:
                case GlobePoints.TypeE.terrorFailed:
                    if (prevPoint.Id != currentPoint.Id)
                    {
                        sameScreenOpened = false;
                    }

                    break;
            }

            return sameScreenOpened;
        }

        /// <summary>
        /// Fixed mapping from point type to info screen. Both fake and real terror points use
        /// TerrorInfo. Mines are not mapped here and would throw.
        /// </summary>
        private ScreenType GetDefaultScreenType(GlobePoints data)
        {
            switch (data.GetCurrentType())
            {
                case GlobePoints.TypeE.None:
                    return ScreenType.None;
                case GlobePoints.TypeE.mission:
                    return ScreenType.MissionInfo;
                case GlobePoints.TypeE.terror:
                    return ScreenType.TerrorInfo;
                case GlobePoints.TypeE.blakeBase:
                    return ScreenType.BaseInfo;
                case GlobePoints.TypeE.citadel:
                    return ScreenType.CitadelInfo;
                case GlobePoints.TypeE.dailyBonuses:
                    return ScreenType.DailyQuestsScreen;
                case GlobePoints.TypeE.stash:
                    return ScreenType.StashScreen;
                case GlobePoints.TypeE.pvp:
                    return ScreenType.PvpInfo;
                case GlobePoints.TypeE.terrorFailed:
                    return ScreenType.FailedTerrorScreen;
                case GlobePoints.TypeE.terrorFake:
                    return ScreenType.TerrorInfo;
                case GlobePoints.TypeE.enemyBase:
                    return ScreenType.EnemyBase;
                default:
                    throw new ArgumentOutOfRangeException(data.GetCurrentType().ToString());
            }
        }

        private object GetDefaultContext(GlobePoints data, Transform pointTransform)
        {
            return Utils.WrapToContext(data, pointTransform);
        }

        /// <summary>
        /// The mission screen gets the mission at the point plus the point data.
        /// </summary>
        private object GetMissionContext(GlobePoints data, Transform pointTransform)
        {
            return Utils.WrapToContext(_missionPoints.GetMissionAtGlobePoint(data), data);
        }

        /// <summary>
        /// Gives callers the globe camera, the root's current scale and the texture-to-screen
        /// ratio, so they can project globe positions onto the render texture.
        /// </summary>
        private void GetCamera(Action<Camera, Vector3, float> callback)
        {
            callback(_camera, _root.transform.localScale, GetRatio());
        }

        /// <summary>
        /// Handles the fight request for a point. It is refused with a notification while a globe
        /// refresh is in progress. Mission, terror and enemy base points must be within helicopter
        /// range, and missions also need the player's level. These then zoom in and open the
        /// prepare screen; other types open their own screens.
        /// </summary>
        private void OnFight(GlobePoints data)
        {
            if (GlobeRefresher.GetProgressState())
            {
                Notification.Show("UpdateGlobeOperation", Notification.NotificationScreenType.Notification);
                return;
            }
            var canBeOpened = new List<GlobePoints.TypeE>
            {
                GlobePoints.TypeE.mission,
                GlobePoints.TypeE.terror,
                GlobePoints.TypeE.enemyBase,
            };
            UserInfo userInfo = UserInfo.GetUserInfo();
            GlobePoints.TypeE currentType = data.GetCurrentType();
            Storage storage = Storage.GetStorage();
            if (canBeOpened.Contains(currentType))
            {
                if (data.Distance > HelicopterUtils.GetHelicopterModifiedDistance())
                {
                    // Missions use the mission notification key. Terror and enemy base points
                    // share the terror key.
                    var key = (int)currentType == (int)GlobePoints.TypeE.mission ? "GlobePointNotify_mission" : "GlobePointNotify_terror";
                    Notification.Show(storage.GetPhrase(key), Notification.NotificationScreenType.Notification);
                    return;
                }
                if ((int)currentType == (int)GlobePoints.TypeE.mission)
                {
                    Mission mission = _missionPoints.GetMissionAtGlobePoint(data);
                    // A mission above the player's level is ignored silently, with no
                    // notification.
                    if (mission.LevelMin > userInfo.Level.CurrentValue)
                    {
                        return;
                    }
                }
                // OpenMission runs only after the zoom-in finishes.
                StartCoroutine(ZoomToPoint(data, OpenMission));
            }
            else if (currentType == GlobePoints.TypeE.blakeBase)
            {
                CommandsStreams.Main.OnNext("GlobeScreen.backToBase");
            }
            else if (currentType == GlobePoints.TypeE.citadel)
            {
                UIManager.OpenScreen(ScreenType.CitadelShop, new object(), true);
            }
            else if (currentType == GlobePoints.TypeE.mine && userInfo.Mines.UserPointByGlobePointId.ContainsKey(data.Id))
            {
                OnClickOnMine(data, userInfo, storage);
            }
            else if (currentType == GlobePoints.TypeE.pvp)
            {
              PvpScreenShower.Show();
            }
            else if (currentType == GlobePoints.TypeE.enemyBase)
            {
                Debug.LogError("TODO : Open fight prepare");
            }
        }

        /// <summary>
        /// Opens the mine attack prepare screen only for an attacked mine in the user's mine map.
        /// It first writes the mine id and 0-based fight index into the shared MineFights object
        /// from storage.
        /// </summary>
        private static void OnClickOnMine(GlobePoints data, UserInfo userInfo, Storage storage)
        {
            if (!userInfo.Mines.UserPointByGlobePointId.ContainsKey(data.Id))
            {
                return;
            }
            MineInfo mineInfo = userInfo.Mines.UserPointByGlobePointId[data.Id];
            if (!mineInfo.AttackInformation.IsAttacked.CurrentValue)
            {
                return;
            }
            MineFights mineFight = storage.MineFights[mineInfo.AttackInformation.MineFightId];
            mineFight.MineId = mineInfo.Id;
            mineFight.CurrentFightIndex = mineInfo.AttackInformation.FightIndex - 1;
            // The screen receives the mine's money code and the buyout price as a two-item list.
            var moneyProperty = new List<object>
            {
                mineInfo.MoneyCode,
                mineInfo.AttackInformation.BuyoutPrice
            };
            var context = Utils.WrapToContext(userInfo, storage, mineFight, moneyProperty);
            CommandsStreams.Main.OnNext("TransitionWindowsSwitcher.SetState", false);
            UIManager.OpenScreen(ScreenType.MineAttackPrepare, context, true);
        }

        /// <summary>
        /// Builds the prepare-screen context. By default the game is the mission at the point. For
        /// a terror point it is the storage Terror with this point's rewards written into it, plus
        /// a TerrorAssaultContext. For an enemy base it is the base defense fight combined with the
        /// user's base info.
        /// </summary>
        private void OpenMission(GlobePoints data)
        {
            UserInfo userInfo = AuthServer.Get().UserInfo.CurrentValue;
            ILocalGame game = _missionPoints.GetMissionAtGlobePoint(data);
            TerrorAssaultContext terrorContext = null;
            if (data.GetCurrentType() == GlobePoints.TypeE.terror)
            {
                Point point = userInfo.TerrorInfo.Points.First((p) => p.PointId == data.Id);
                int terrorId = point.TerrorId;
                var terror = Storage.GetStorage().Terrors[terrorId];
                // Writes into the Terror object held by storage, so other readers of that terror
                // see these rewards.
                terror.Rewards = point.Rewards;
                game = terror;
                terrorContext = new TerrorAssaultContext(userInfo, point);
            }
            else if (data.GetCurrentType() == GlobePoints.TypeE.enemyBase)
            {
                EnemyBaseInfo info = userInfo.EnemyBases.UserPointByGlobePointId[data.Id];
                game = Storage.GetStorage().BaseDefenseSettings.FightId.SetUserData(info);
            }

            var context = Utils.WrapToContext(userInfo, Storage.GetStorage(), terrorContext, game);
            var isTerrorOpened = data.GetCurrentType() == GlobePoints.TypeE.terror;
            // The transition switcher is turned off for terror assaults and on for missions and
            // enemy bases.
            CommandsStreams.Main.OnNext("TransitionWindowsSwitcher.SetState", !isTerrorOpened);
            UIManager.OpenScreen(isTerrorOpened ? ScreenType.PrepareForTerrorAssault : ScreenType.MissionPrepareScreen,
                context, true);
        }


        /// <summary>
        /// Sets _isZoomed so OnGlobeVisible later zooms back out from the enlarged scale. Input is
        /// disabled only while the zoom plays; the action runs after it completes.
        /// </summary>
        private IEnumerator ZoomToPoint(GlobePoints data, Action<GlobePoints> action)
        {
            _isZoomed = true;
            _isInputDisabled = true;
            CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", SoundManager.ActionE.GlobeZoomIn);
            // Grows the root from the normal finish position to one scaled by _pointZoomScale,
            // over _pointZoomTime.
            yield return StartCoroutine(Transition(GetFinishPosition(), GetFinishPosition(_pointZoomScale), _pointZoomTime));
            _isInputDisabled = false;
            action(data);
        }

        /// <summary>
        /// Broadcasts the crosshair value and sets the animator's "color" integer. Negative values,
        /// such as unavailable states if their enum values are negative, also hide the fight
        /// button.
        /// </summary>
        private void UpdateTargetAnimator(int value)
        {
            CommandsStreams.Main.OnNext(EVENT_UPDATE_TARGET_COLOR, value);
            _targetAnimator.SetInteger("color", value);
            if (value < 0)
            {
                CommandsStreams.Main.OnNext("FightButtonController.hide");
            }
        }

        /// <summary>
        /// Chooses the crosshair for a point. Anything beyond helicopter range shows an unavailable
        /// variant, which is drone-specific for drone point types. In-range points map by type.
        /// </summary>
        private void UpdateTargetAnimator(GlobePoint globePoint)
        {
            UserInfo userInfo = AuthServer.Get().UserInfo.CurrentValue;
            int distance = HelicopterUtils.GetHelicopterModifiedDistance();
            GlobePoints.TypeE type = globePoint.Data.GetCurrentType();

            if (globePoint.Data.Distance > distance)
            {
                bool isDronePoint = GlobePointsExtentions.IsDronePoint(type);
                var animatorType = isDronePoint ? CrosshairType.UnavailableWithoutDrone : CrosshairType.Unavailable;
                UpdateTargetAnimator((int)animatorType);
                return;
            }

            switch (type)
            {
                case GlobePoints.TypeE.terror:
                    // LINQ First requires a user terror point with this id.
                    int terrorId = userInfo.TerrorInfo.Points.First((p) => p.PointId == globePoint.Data.Id).TerrorId;
                    Terror terror = globePoint.Data.Storage.Terrors[terrorId];
                    // The value is offset from TerrorLevel1 by complexity. For example, complexity
                    // 2 gives the enum value two above TerrorLevel1.
                    int terrorComplexity = (int)(CrosshairType.TerrorLevel1) + terror.Type.Complexity;
                    UpdateTargetAnimator(terrorComplexity);
                    break;
                case GlobePoints.TypeE.mission:
                    UpdateTargetAnimator((int)CrosshairType.Mission);
                    break;
                case GlobePoints.TypeE.terrorFailed:
                case GlobePoints.TypeE.terrorFake:
                    UpdateTargetAnimator((int)CrosshairType.UnavailableLostTerror);
                    break;
                case GlobePoints.TypeE.blakeBase:
                case GlobePoints.TypeE.citadel:
                    UpdateTargetAnimator((int)CrosshairType.Base);
                    break;
                case GlobePoints.TypeE.dailyBonuses:
                    UpdateTargetAnimator((int)CrosshairType.DailyQuest);
                    break;
                case GlobePoints.TypeE.stash:
                    UpdateTargetAnimator((int)CrosshairType.Sector);
                    break;
                case GlobePoints.TypeE.mine:
                    // A mine missing from the user's mine map leaves the crosshair unchanged.
                    if (userInfo.Mines.UserPointByGlobePointId.ContainsKey(globePoint.Data.Id))
                    {
                        MineInfo mineInfo = userInfo.Mines.UserPointByGlobePointId[globePoint.Data.Id];
                        bool isAttacked = mineInfo.AttackInformation.IsAttacked.CurrentValue;
                        bool isCrosshairHidden = mineInfo.Visual.HidePointCrosshair.CurrentValue;
                        // A hidden crosshair takes priority over the attacked state.
                        if (isCrosshairHidden)
                        {
                            UpdateTargetAnimator((int)CrosshairType.Hidden);
                        }
                        else if (isAttacked)
                        {
                            UpdateTargetAnimator((int)CrosshairType.NationalGuard);
                        }
                        else
                        {
                            UpdateTargetAnimator((int)CrosshairType.Boss);
                        }
                    }
                    break;
                case GlobePoints.TypeE.enemyBase:
                    UpdateTargetAnimator((int)CrosshairType.Antiaircraft);
                    break;
                default:
                    // Unlisted types send their own enum value as the crosshair integer.
                    UpdateTargetAnimator((int)type);
                    break;
            }
        }

        /// <summary>
        /// Detaches the camera from the pooled texture and disposes every point container that was
        /// created.
        /// </summary>
        private void OnDestroy()
        {
            if (_camera != null)
            {
                _camera.enabled = false;
                _camera.targetTexture = null;
            }

            _minePoints?.Dispose();
            _stashPoints?.Dispose();
            _missionPoints?.Dispose();
            _failedTerrorPoints?.Dispose();
            _fakeFailedTerrorPoints?.Dispose();
            _enemyBasesPoints?.Dispose();
            Utils.Dispose(_terrorsChecker);
        }

        /// <summary>
        /// Stops every coroutine, including the input loop and any snap. When the globe becomes
        /// visible it restarts input handling, zooms back from the zoomed scale (or scale 1) to the
        /// normal finish position, and reselects. When hidden, it returns the texture to the pool.
        /// </summary>
        private void OnGlobeVisible(bool value)
        {
            _isShowed = false;
            _isTransition = false;
            StopAllCoroutines();
            _camera.enabled = value;
            if (value)
            {
                StartCoroutine(CatchInput());
                float scale = _isZoomed ? _pointZoomScale : 1f;
                _isZoomed = false;
                StartCoroutine(Transition(GetFinishPosition(scale), GetFinishPosition(), _pointZoomTime));
                StartCoroutine(SelectCurrentPoint());
            }
            else
            {
                Singleton<TexturesPool>.Instance.Release(ref _texture);
            }
        }

        /// <summary>
        /// Ignored while a transition runs or the globe is already shown. Before showing it
        /// refreshes pvp, daily and terror views and cancels any snap.
        /// </summary>
        private void OnGlobeShow(int initialPointId)
        {
            if (_isTransition || _isShowed)
            {
                return;
            }

            UpdateDailyQuestAndPvpPoints();
            UpdateTerrorPoints();
            StopGoToPoint();
            // The requested id wins. Otherwise the daily bonuses point is used, then the base
            // point. If none exists, null is passed and Show keeps the previous selection.
            GameObject initialPoint = _points.Find((point) => point.GetComponent<GlobePoint>().Data.Id == initialPointId);
            if (initialPoint == null)
            {
                initialPoint = _points.Find((point) => point.GetComponent<GlobePoint>().Data.GetCurrentType() == GlobePoints.TypeE.dailyBonuses) ?? _points.Find((point) => point.GetComponent<GlobePoint>().Data.GetCurrentType() == GlobePoints.TypeE.blakeBase);
            }
            StartCoroutine(Show(initialPoint));
        }

        /// <summary>
        /// Clearing _selectedPoint after starting Hide does not affect Hide's transition, because
        /// Transition reads the selection only before its first yield.
        /// </summary>
        private void OnGlobeHide()
        {
            if (_isTransition || !_isShowed)
            {
                return;
            }
            StopAllCoroutines();
            StartCoroutine(Hide());
            _selectedPoint = null;
        }

        /// <summary>
        /// Sets the flags first, so show and hide requests are ignored until the transition ends.
        /// It resets animators, focuses the initial point if it supports focusing, and moves the
        /// root from the base globe to the anchor. Then it selects the point, enables child
        /// animations and broadcasts EVENT_GLOBE_SHOWED.
        /// </summary>
        private IEnumerator Show(GameObject initialPoint)
        {
            CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", SoundManager.ActionE.GlobeOpen);
            _isTransition = true;
            _isShowed = true;
            UpdateTargetAnimator((int)CrosshairType.Default);
            _root.SetActive(true);
            RestartAnimators();
            UpdateAnimator(true);
            IFocusablePoint focusable;
            if (initialPoint != null && (focusable = initialPoint.GetComponent<IFocusablePoint>()) != null)
            {
                focusable.Focus();
            }
            yield return StartCoroutine(Transition(GetStartPosition(), GetFinishPosition(), _transitionTime, initialPoint));
            StartCoroutine(SelectCurrentPoint());
            UpdateChildrenAnimators(true);
            _isTransition = false;
            CommandsStreams.Main.OnNext(EVENT_GLOBE_SHOWED);
        }

        /// <summary>
        /// Reverses Show: it disables animations and moves the root from the anchor back to the
        /// base globe's on-screen position. Afterwards it navigates UIManager to GlobeScreen, sends
        /// back, and broadcasts EVENT_GLOBE_HIDDEN.
        /// </summary>
        private IEnumerator Hide()
        {
            Vector2 targetPointRotation;
            if (GlobeWidget.TryGetTargetPoint(out targetPointRotation))
            {
                Vector2 globalTargetPoint = NormolizeRotation(targetPointRotation);
                Rotate(_orangeGlobe.transform, -1 * globalTargetPoint);
            }
            else
            {
                Quaternion rotation = IsWidgetInRotationMode() ? BaseGlobeRotation : Quaternion.identity;
                _orangeGlobe.transform.rotation = rotation;
            }
            CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", SoundManager.ActionE.GlobeClose);
            _isTransition = true;
            _isShowed = false;
            UpdateTargetAnimator((int)CrosshairType.Default);
            UpdateAnimator(false);
            UpdateChildrenAnimators(false);
            yield return StartCoroutine(Transition(GetFinishPosition(), GetStartPosition(), _transitionTime));
            _isTransition = false;
            CommandsStreams.Main.OnNext("UIManager.EventGoToScreenWithType", ScreenType.GlobeScreen);
            CommandsStreams.Main.OnNext("UIManager.back");
            CommandsStreams.Main.OnNext(EVENT_GLOBE_HIDDEN);
        }

        /// <summary>
        /// Start position: the base globe's screen position re-projected into the globe camera.
        /// Start scale: how wide BASE_GLOBE_SCALE world units look after that projection, times
        /// GLOBE_SCALE.
        /// </summary>
        private GlobePosition GetStartPosition()
        {
            return new GlobePosition
            {
                Position = TranslateWorldToWorld(BaseGlobePosition),
                Scale = GetScale(BaseGlobePosition, new Vector3(BASE_GLOBE_SCALE, 0, 0), TranslateWorldToWorld)
            };
        }

        /// <summary>
        /// The finish point lies at the anchor, 26 units beyond the near clip plane. Its scale
        /// comes from the projected width of 0.25 × _widthScale × scale viewport units.
        /// </summary>
        private GlobePosition GetFinishPosition(float scale = 1f)
        {
            Vector3 targetViewport = new Vector3(_anchor.x, _anchor.y, _camera.nearClipPlane + 26);
            return new GlobePosition
            {
                Position = TranslateViewportToWorld(targetViewport),
                Scale = GetScale(targetViewport,
                    new Vector3(_widthScale * 0.25f * scale, 0, 0),
                    TranslateViewportToWorld)
            };
        }

        /// <summary>
        /// Drives the "Transition" bool on this object's own animator, if it has one.
        /// </summary>
        private void UpdateAnimator(bool value)
        {
            var animator = GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetBool("Transition", value);
            }
        }

        /// <summary>
        /// Only point views within helicopter range get the Transition flag. Views beyond range
        /// keep their current state.
        /// </summary>
        private void UpdateChildrenAnimators(bool value)
        {
            if (_ringsAnimator != null)
            {
                _ringsAnimator.SetBool("Transition", value);
            }

            int distance = HelicopterUtils.GetHelicopterModifiedDistance();
            foreach (GameObject point in _points)
            {
                GlobePoint globePoint = point.GetComponent<GlobePoint>();
                if (globePoint.Data.Distance > distance)
                {
                    continue;
                }
                var animator = point.GetComponent<Animator>();
                if (animator != null)
                {
                    animator.SetBool("Transition", value);
                }
            }

            if (_targetAnimator != null)
            {
                _targetAnimator.SetBool("Transition", value);
            }
        }
        
        /// <summary>
        /// Projects a position and the same position shifted by diff, then uses the absolute x gap
        /// times GLOBE_SCALE as a uniform scale. For example, a gap of 2 units gives 0.625 on every
        /// axis.
        /// </summary>
        private Vector3 GetScale(Vector3 position, Vector3 diff, Func<Vector3, Vector3> func)
        {
            Vector3 v1 = func(position);
            Vector3 v2 = func(position + diff);
            return Mathf.Abs(v1.x - v2.x) * GLOBE_SCALE * Vector3.one;
        }

        /// <summary>
        /// Snaps the root to the start pose and turns the globe so the given point (or the current
        /// selection) faces the camera. After one frame it slerps position and scale to the finish.
        /// If time is 0 the loop never runs and the root stays at the start pose.
        /// </summary>
        private IEnumerator Transition(GlobePosition start, GlobePosition finish, float time, GameObject selectPoint = null)
        {
            _root.transform.position = start.Position;
            _root.transform.localScale = start.Scale;
            _orangeGlobe.transform.rotation = BaseGlobeRotation;
            
            // A passed point becomes the selection only when views exist.
            if (_points.Count > 0 && selectPoint != null)
            {
                _selectedPoint = selectPoint;
            }
            
            if (_selectedPoint != null)
            {
                var point = _selectedPoint.GetComponent<GlobePoint>();
                Vector2 rotation = point.Rotation;
                // Negated because a point faces the camera when the globe rotation equals minus
                // the point's rotation.
                rotation *= -1f;
                Rotate(_globe.transform, rotation);
                _rotation = rotation;
            }
            yield return null;
            float timeLeft = 0f;
            while (timeLeft < time)
            {
                // Clamping lets the last step land exactly on the finish. For example, with time
                // 0.5 and frame deltas of 0.3, t goes 0.6 and then 1.
                timeLeft = Mathf.Clamp(timeLeft + GameTime.DeltaTime, 0, time);
                float t = timeLeft / time;
                _root.transform.position = Vector3.Slerp(start.Position, finish.Position, t);
                _root.transform.localScale = Vector3.Slerp(start.Scale, finish.Scale, t);

                yield return null;
            }
        }

        /// <summary>
        /// Converts a world position seen by the main camera into the globe camera's world space.
        /// The screen position is scaled by GetRatio to texture pixels and keeps the main camera's
        /// depth as z.
        /// </summary>
        private Vector3 TranslateWorldToWorld(Vector3 worldPosition)
        {
            return _camera.ScreenToWorldPoint(_mainCamera.WorldToScreenPoint(worldPosition) * GetRatio());
        }

        private Vector3 TranslateViewportToWorld(Vector3 viewportPosition)
        {
            return _camera.ViewportToWorldPoint(viewportPosition);
        }

        /// <summary>
        /// Rebind returns each animator to its default state before a new show. TransitionSpeed is
        /// 1/_transitionTime, so a transition of 0.5 s plays the animator at speed 2.
        /// </summary>
        private void RestartAnimators()
        {
            var animator = GetComponent<Animator>();
            if (animator != null)
            {
                animator.Rebind();
                animator.SetFloat("TransitionSpeed", 1 / _transitionTime);
            }

            if (_ringsAnimator != null)
            {
                _ringsAnimator.Rebind();
            }

            if (_targetAnimator != null)
            {
                _targetAnimator.Rebind();
            }
        }

        /// <summary>
        /// Waits one frame before selecting the current point and updating its crosshair.
        /// </summary>
        private IEnumerator SelectCurrentPoint()
        {
            yield return null;
            if (_selectedPoint != null)
            {
                GlobePoint point = _selectedPoint.GetComponent<GlobePoint>();
                point.Select();
                UpdateTargetAnimator(point);
            }
        }

        /// <summary>
        /// A null image only detaches the camera output. Otherwise one texture at the quality
        /// setting's resolution is rented once and reused until released.
        /// </summary>
        private void SetImage(RawImage rawImage)
        {
            if (rawImage == null)
            {
                _camera.targetTexture = null;
                return;
            }

            if (_texture == null)
            {
                Vector2 resolution = QualitySettingsController.GetResolution(false);
                _texture = Singleton<TexturesPool>.Instance.GetTexture(resolution);
            }
            _camera.enabled = true;
            _camera.targetTexture = _texture;
            rawImage.texture = _texture;
        }

        /// <summary>
        /// Gets user info through a callback on the command stream and does nothing if it is null.
        /// It adds a pvp view while the challenge is active and none is shown, or removes the pvp
        /// view when inactive. While the daily quest task exists, it adds a daily bonuses view if
        /// no active one of that type is shown.
        /// </summary>
        private void UpdateDailyQuestAndPvpPoints()
        {
            CommandsStreams.Main.OnNext("AuthServerBehaviour.getUserInfo", (Action<UserInfo>)((userInfo) =>
            {

                if (userInfo == null)
                {
                    return;
                }
                Storage storage = Storage.GetStorage();
                if (userInfo.PvpChallenge.IsActive.CurrentValue)
                {
                    GameObject activePvpPoint = _points.Find(
                        item => item.activeSelf && 
                            item.GetComponent<GlobePoint>().Data.GetCurrentType() == GlobePoints.TypeE.pvp);
                    if (activePvpPoint == null)
                    {
                        GlobePoints point = Utils.FindValue(storage.GlobePoints, (item) => item.Id == userInfo.PvpChallenge.PointId.CurrentValue);
                        AddPointViewToGlobe(GlobePoints.TypeE.pvp, point);
                    }
                }
                else
                {
                    // The removal searches by OriginalType, the type the view was created as,
                    // rather than the point's current type.
                    GameObject pvpPoint = _points.Find(
                        item => item.activeSelf && 
                            item.GetComponent<GlobePoint>().OriginalType == GlobePoints.TypeE.pvp);
                    if (pvpPoint != null)
                    {
                        DestroyPoint(pvpPoint.GetComponent<GlobePoint>());
                    }
                }

                if (userInfo.Tasks.TaskInfos.Find(item => item.Id == storage.QuestsSettings.Task.Id)
                    != null)
                {
                    List<GlobePoints> globePoints =
                        storage.GlobePoints.Values.ToList().FindAll(item => item.GetCurrentType() == GlobePoints.TypeE.dailyBonuses);
                    foreach (GlobePoints point in globePoints)
                    {
                        GlobePoints.TypeE pointType = point.GetCurrentType();

                        GameObject oldPoint = _points.Find(
                            item => item.activeSelf && 
                                item.GetComponent<GlobePoint>().Data.GetCurrentType() == pointType);
                        if (oldPoint == null)
                        {
                            AddPointViewToGlobe(pointType, point);
                        }
                    }
                }
            }));
        }

        private IEnumerator UpdateData(bool focus = true)
        {
            // Destroys all existing views first, so rerunning rebuilds from scratch.
            _points.ForEach(Destroy);
            _points.Clear();
            while (Storage.GetStorage() == null)
            {
                yield return null;
            }
            Storage storage = Storage.GetStorage();
            _globe.transform.rotation = Quaternion.identity;
            // Only the base point (and daily bonuses once the quest task exists) is added
            // directly. The other types come from their containers and subscriptions.
            var allowedTypes = new List<GlobePoints.TypeE>
            {
                GlobePoints.TypeE.blakeBase,
            };
            while (AuthServer.Get() == null)
            {
                yield return null;
            }
            AuthServer authServer = AuthServer.Get();
            UserInfo userInfo = authServer.UserInfo.CurrentValue;

            if (userInfo != null && userInfo.Tasks.TaskInfos.Find(item =>
                    item.Id == storage.QuestsSettings.Task.Id) != null)
            {
                allowedTypes.Add(GlobePoints.TypeE.dailyBonuses);
            }
            List<GlobePoints> globePoints = 
                storage.GlobePoints.Values.ToList().FindAll(point => allowedTypes.Contains(point.GetCurrentType()));
            foreach (GlobePoints globePoint in globePoints)
            {
                AddPointViewToGlobe(globePoint.GetCurrentType(), globePoint);
            }

            // With user info present, the containers are created now. Otherwise OnUserInfoReceived
            // creates them when the flag turns true.
            bool userInfoReceived = authServer.UserInfoReceived.CurrentValue;
            if (userInfoReceived)
            {
                AddSubcriptions(userInfo);
                var minePointProvider = new MinePointProvider(_minePointPrefabs);
                _minePoints = new MineGlobePoints(authServer.UserInfo.CurrentValue, minePointProvider, this);
                _failedTerrorPoints = new FailedTerrorGlobePoints(userInfo, _terrorPointItems, this);
                _fakeFailedTerrorPoints = new FakeFailedTerrorPointController(_terrorPointItems, this);
                _stashPoints = new StashesGlobePoints(userInfo, _stashPoint, this);
                _enemyBasesPoints = new EnemyBasesGlobePoints(_enemyBasePoint, this, userInfo.EnemyBases.Points);
                _flyingDronesController.SetPointContainers(_minePoints, _stashPoints, _failedTerrorPoints);
                _missionPoints.UpdateMissionPoints();
            }
            else
            {
                // Added to _subscriptions so OnDisable disposes it. OnEnable already created that
                // set, since Unity runs it before Start.
                _subscriptions.Add(authServer.UserInfoReceived.Subscribe(OnUserInfoReceived));
            }
            // The provider is rebuilt because _points was cleared and refilled above.
            _initialPointProvider.SafeDispose();
            _initialPointProvider = new GlobeInitialPointProvider(_points);
            if (focus)
            {
                TryFocusOnLast(storage, userInfo);
            }
        }

        /// <summary>
        /// Disposes the previous set first, so calling it from both OnEnable and UpdateData never
        /// leaves duplicate subscriptions.
        /// </summary>
        private void AddSubcriptions(UserInfo userInfo)
        {
            Utils.DisposeAndSetNull(ref _subscriptions1);
            _subscriptions1 = new CompositeDisposable
            {
                userInfo.TerrorInfo.Points.Subscribe(TerrorPointsSubscription),
                userInfo.HelicopterId.Subscribe(UpdateHelictopterRadius),
                userInfo.Missions.Subscribe((command, progresses) => TryShowCitadelPoint()),
                userInfo.HelicopterDistance.Subscribe(_ => OnHelictoperDistanceModificatorChanged()),
            };
        }

        /// <summary>
        /// Focuses the last fight's point at most once per stored request.
        /// </summary>
        private void TryFocusOnLast(Storage storage, UserInfo userInfo)
        {
            if (_lastFightInfo != null)
            {
                FocusLastFightController.FocusLastPoint(storage, userInfo, _lastFightInfo.Value);
                _lastFightInfo = null;
            }
        }

        /// <summary>
        /// Ignores false notifications. On true it repeats the container setup that UpdateData
        /// performs when user info is already present.
        /// </summary>
        private void OnUserInfoReceived(bool received)
        {
            if (!received)
            {
                return;
            }
            AuthServer authServer = AuthServer.Get();
            UserInfo userInfo = authServer.UserInfo.CurrentValue;
            {
                AddSubcriptions(UserInfo.GetUserInfo());
            }
            var minePointProvider = new MinePointProvider(_minePointPrefabs);
            _minePoints = new MineGlobePoints(authServer.UserInfo.CurrentValue, minePointProvider, this);
            _stashPoints = new StashesGlobePoints(userInfo, _stashPoint, this);
            _enemyBasesPoints = new EnemyBasesGlobePoints(_enemyBasePoint, this, userInfo.EnemyBases.Points);
            _failedTerrorPoints = new FailedTerrorGlobePoints(userInfo, _terrorPointItems, this);
            _fakeFailedTerrorPoints = new FakeFailedTerrorPointController(_terrorPointItems, this);
            _flyingDronesController.SetPointContainers(_minePoints, _stashPoints, _failedTerrorPoints);
            _missionPoints.UpdateMissionPoints();
        }

        /// <summary>
        /// Adds every citadel point once the citadel mission is passed. _isCitadelShown stops later
        /// mission updates from adding duplicates.
        /// </summary>
        private void TryShowCitadelPoint()
        {
            var userInfo = UserInfo.GetUserInfo();
            var storage = Storage.GetStorage();
            if (userInfo != null && storage.CitadelSettings.Mission.IsPassed(userInfo) && !_isCitadelShown)
            {
                List<GlobePoints> citadelPoints =
                    storage.GlobePoints.Values.ToList().FindAll(point => point.GetCurrentType() == GlobePoints.TypeE.citadel);
                foreach (var citadelPoint in citadelPoints)
                {
                    AddPointViewToGlobe(GlobePoints.TypeE.citadel, citadelPoint);
                }
                _isCitadelShown = true;
            }
        }

        /// <summary>
        /// A change of the distance modifier reuses the helicopter radius update with the current
        /// helicopter id.
        /// </summary>
        private void OnHelictoperDistanceModificatorChanged()
        {
            UpdateHelictopterRadius(UserInfo.GetUserInfo().HelicopterId.CurrentValue);
        }

        /// <summary>
        /// Sets the range ring to the helicopter's modified distance divided by a fixed radius
        /// constant, so a distance equal to that constant gives 1, or 0 without a helicopter. It
        /// then rebuilds terror views, whose prefab and animation depend on range.
        /// </summary>
        private void UpdateHelictopterRadius(int helicopterId)
        {
            var storage = Storage.GetStorage();
            var helicopter = storage.GetHelicopter(helicopterId);
            float helicopterRadius = 14997.964f;
            if (helicopter != null)
            {
                float normalDistance = helicopter.GetModifiedDistance() / helicopterRadius;
                _helicopterRadius.SetRadius(normalDistance);
            }
            else
            {
                _helicopterRadius.SetRadius(0);
            }

            var userInfo = UserInfo.GetUserInfo();
            if (userInfo != null && userInfo.TerrorInfo != null && userInfo.TerrorInfo.Points != null)
            {
                Point[] points = userInfo.TerrorInfo.Points.ToArray();
                UnsubscribeFromTerrorPoints(points);
                SubscribeForNewTerrorPoints(points);
            }
        }

        /// <summary>
        /// Creates the view and records the requested type as OriginalType. The base point also
        /// orients the helicopter ring and registers itself with the drone controller.
        /// </summary>
        private GlobePoint AddPointViewToGlobe(GlobePoints.TypeE type, GlobePoints storagePoint, Point point = null)
        {
            GlobePoint globePoint = AddPoint(GetPointPrefab(type, storagePoint, point), storagePoint);
            if (type == GlobePoints.TypeE.blakeBase)
            {
                _helicopterRadius.transform.rotation = globePoint.transform.rotation;
                _flyingDronesController.SetBasePoint(globePoint);
            }
            globePoint.OriginalType = type;
            return globePoint;
        }

        /// <summary>
        /// Terror points beyond range use the inactive prefab. In-range terror points use the
        /// prefab for their complexity, and all other types use the prefab table by type.
        /// </summary>
        private GameObject GetPointPrefab(GlobePoints.TypeE type, GlobePoints storagePoint, Point userPoint)
        {
            if (type == GlobePoints.TypeE.terror)
            {
                Terror terror = storagePoint.Storage.Terrors[userPoint.TerrorId];
                int distance = HelicopterUtils.GetHelicopterModifiedDistance();
                if (storagePoint.Distance > distance)
                {
                    return _inactivePoint;
                }
                return _terrorPointItems.First(point => point.TerrorLevel == terror.Type.Complexity).PointPrefab;
            }

            return _pointItems.Find(item => item.Type == type).PointPrefab;
        }

        /// <summary>
        /// Rebuilds only the terror points that currently have views, recreating them with the
        /// current range.
        /// </summary>
        private void UpdateTerrorPoints()
        {
            Point[] points = _terrorPoints.Keys.ToArray();
            UnsubscribeFromTerrorPoints(points);
            SubscribeForNewTerrorPoints(points);
        }

        /// <summary>
        /// Add, AddRange and NewList create views for the given points. Remove and Clear tear them
        /// down. Every change then refreshes the pvp and daily views.
        /// </summary>
        private void TerrorPointsSubscription(ReactiveListCommand command, Point[] points)
        {
            switch (command)
            {
                case ReactiveListCommand.NewList:
                    SubscribeForNewTerrorPoints(points);
                    break;
                case ReactiveListCommand.Add:
                    SubscribeForNewTerrorPoints(points);
                    break;
                case ReactiveListCommand.AddRange:
                    SubscribeForNewTerrorPoints(points);
                    break;
                case ReactiveListCommand.Remove:
                    UnsubscribeFromTerrorPoints(points);
                    break;
                case ReactiveListCommand.Clear:
                    UnsubscribeFromTerrorPoints(_terrorPointsSubscriptions.Keys.ToArray());
                    break;
                default:
                    throw new ArgumentOutOfRangeException("command",  command, null);
            }
            UpdateDailyQuestAndPvpPoints();
        }

        /// <summary>
        /// Status subscription for each terror point that got a view. Its entry stays after the
        /// view is destroyed until it is unsubscribed.
        /// </summary>
        private readonly Dictionary<Point, IDisposable> _terrorPointsSubscriptions
            = new Dictionary<Point, IDisposable>();

        /// <summary>
        /// View for each user terror point that is currently shown on the globe.
        /// </summary>
        private readonly Dictionary<Point, GlobePoint> _terrorPoints = new Dictionary<Point, GlobePoint>();

        /// <summary>
        /// Every view created by AddPoint. Raycast hits, nearest-point search and priority lookups
        /// consider only these.
        /// </summary>
        private readonly List<GameObject> _points = new List<GameObject>();

        private readonly TerrorsChecker _terrorsChecker = new TerrorsChecker();


        /// <summary>
        /// Skips terror points whose terror is not production-ready in release or production
        /// builds, whose globe point is missing from storage, or whose status is not New. Each
        /// remaining point gets a view and a status subscription that destroys the view when the
        /// status leaves New.
        /// </summary>
        private void SubscribeForNewTerrorPoints(Point[] points)
        {
            Storage storage = ServerData.Storage.GetStorage();
            int distance = HelicopterUtils.GetHelicopterModifiedDistance();
            foreach (Point point in points)
            {
                if (!storage.Terrors[point.TerrorId].ProductionReady &&
                    (BuildConfig.IsRelease() || BuildConfig.IsProduction()))
                {
                    continue;
                }
                if (!storage.GlobePoints.ContainsKey(point.PointId))
                {
                    continue;
                }
                if (point.Status.CurrentValue != Point.StatusE.New)
                {
                    continue;
                }
                GlobePoint globePoint = AddPointViewToGlobe(GlobePoints.TypeE.terror, storage.GlobePoints[point.PointId], point);
                _terrorPoints[point] = globePoint;
                Animator animator = globePoint.gameObject.GetComponent<Animator>();
                if (animator != null)
                {
                    // Views beyond range stay without the Transition animation.
                    animator.SetBool("Transition", globePoint.Data.Distance <= distance);
                }
                _terrorPointsSubscriptions[point] = point.Status.Subscribe(status =>
                {
                    if (status == Point.StatusE.New)
                    {
                        return;
                    }
                    DestroyTerrorPointView(point);
                });
            }
        }

        /// <summary>
        /// Destroys the view even when no subscription is recorded, then disposes and removes any
        /// subscription.
        /// </summary>
        private void UnsubscribeFromTerrorPoints(Point[] points)
        {
            Array.ForEach(points, point =>
            {
                DestroyTerrorPointView(point);
                if (!_terrorPointsSubscriptions.ContainsKey(point))
                {
                    return;
                }
                _terrorPointsSubscriptions[point].Dispose();
                _terrorPointsSubscriptions.Remove(point);
            });
        }

        private void DestroyTerrorPointView(Point point)
        {
            if (!_terrorPoints.ContainsKey(point))
            {
                return;
            }
            DestroyPoint(_terrorPoints[point]);
            _terrorPoints.Remove(point);
        }

        /// <summary>
        /// Removes the view from _points and destroys it. If it was the selection and this object
        /// is active, the target moves to the best-priority point, otherwise the nearest one,
        /// without sound. Unity destroys objects at the end of the frame, so point.gameObject can
        /// still be compared here.
        /// </summary>
        public void DestroyPoint(GlobePoint point, bool changeTarget = true)
        {
            _points.Remove(point.gameObject);
            Destroy(point.gameObject);

            // chosen point was destroyed
            if (changeTarget && _selectedPoint == point.gameObject && gameObject.activeSelf)
            {
                float minDistance = 0;
                _selectedPoint = GetPointWithBestPriority();
                if (_selectedPoint == null)
                {
                    _selectedPoint = GetTheNearestPoint(ref minDistance);
                }
                GoToPoint(_selectedPoint, 0.2f, false);
            }
        }

        /// <summary>
        /// Asks the initial point provider through a callback for the preferred point id. -1 means
        /// none. A missing answer leaves 0, and an id without a view returns null.
        /// </summary>
        private GameObject GetPointWithBestPriority()
        {
            int bestPointId = 0;
            CommandsStreams.Main.OnNext("GlobeInitialPointProvider.GetGlobePointIdWithCommonPriority", (Action<int>)delegate(int pointId)
            {
                bestPointId = pointId;
            });
            if (bestPointId == -1)
            {
                return null;
            }
            return _points.Find(somePoint => somePoint.GetComponent<GlobePoint>().Data.Id == bestPointId);
        }

        /// <summary>
        /// Instantiates the prefab under the globe and initialises it. The globe is set to identity
        /// while the point is oriented, so the point's local rotation does not depend on how the
        /// globe is currently turned.
        /// </summary>
        public GlobePoint AddPoint(GameObject prefab, GlobePoints storagePoint)
        {
            var point = Instantiate(prefab, _globe.transform, false);
            var globePoint = point.GetComponent<GlobePoint>();
            globePoint.Init(storagePoint);
            Quaternion globeRotation = _globe.transform.rotation;
            _globe.transform.rotation = Quaternion.identity;
            RotateInverse(point.transform, globePoint.Rotation);
            _globe.transform.rotation = globeRotation;
            _points.Add(point);
            return globePoint;
        }

        /// <summary>
        /// Runs until StopAllCoroutines. Each gesture is processed to completion before the next
        /// one is looked at.
        /// </summary>
        private IEnumerator CatchInput()
        {
            while (true)
            {
                if (IsThereInput())
                {
                    yield return StartCoroutine(ApplyRay());
                }
                else
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Raycasts up to 100 units from the pointer. The hit counts only if it belongs to a view
        /// in _points; child colliders count through GetComponentInParent. A miss starts a globe
        /// drag. On a hit, the pointer moves accumulate until release or the threshold. A short tap
        /// on the selected point fights; on another point it selects and snaps.
        /// </summary>
        private IEnumerator ApplyRay()
        {
            Vector3 position = GetInputPosition();
            Ray ray = _camera.ScreenPointToRay(position);

            RaycastHit hit;
            GameObject point = null;
            GlobePoint globePoint = null;
            if (Physics.Raycast(ray, out hit, 100f))
            {
                GameObject go = hit.collider.gameObject;
                globePoint = go.GetComponentInParent<GlobePoint>();
                if (globePoint != null && _points.Contains(globePoint.gameObject))
                {
                    point = globePoint.gameObject;
                }
            }

            if (point == null)
            {
                yield return StartCoroutine(RotateGlobe());
                yield break;
            }

            float timer = 0f;
            while (IsThereInput() && DRAG_THRESHOLD > timer)
            {
                // Adds the movement in inches times _sensitivity. For example, three frames of 0.5
                // reach 1.5, which is not below the threshold, so the gesture becomes a drag.
                timer += GetInputDelta().magnitude;
                yield return null;
            }

            if (timer < DRAG_THRESHOLD)
            {
                if (point == _selectedPoint)
                {
                    globePoint.Fight();
                }
                else
                {
                    _selectedPoint = point;
                    GoToPoint(_selectedPoint);
                    // Waits for the snap so no new gesture starts mid-animation.
                    yield return _goToPointCoroutine;
                }
                yield break;
            }

            yield return StartCoroutine(RotateGlobe());
        }

        /// <summary>
        /// Drag distance, in GetInputDelta units, below which a press counts as a tap.
        /// </summary>
        public const float DRAG_THRESHOLD = 1.5f;
        
        /// <summary>
        /// Opens the info screen for a view's point data.
        /// </summary>
        private void OpenScreenPoint(GameObject point)
        {
            GlobePoint data = point.GetComponent<GlobePoint>();
            OnSelect(data.Data, point.transform);
        }

        /// <summary>
        /// While the pointer is down, it rotates the globe with x inverted and opens the screen of
        /// a nearest point that is close enough. The crosshair resets once after the first real
        /// movement. After release it stays if it is exactly on a point, snaps to a point within
        /// _autoMoveDistance, or otherwise waits _returnTime without input and then snaps back to
        /// _selectedPoint.
        /// </summary>
        private IEnumerator RotateGlobe()
        {
            Vector3 input = Vector3.zero;
            bool state = true;
            while (IsThereInput())
            {
                input = GetInputDelta();
                input.x *= -1f;
                UpdateRotation(input);
                float distance = 0f;
                GameObject nearestPoint = GetTheNearestPoint(ref distance);
                bool differentPoint = nearestPoint.GetComponent<GlobePoint>() != _selectedPoint;
                if (differentPoint && distance < _showingScreenDistance)
                {
                    OpenScreenPoint(nearestPoint);
                }
                yield return null;
                if (input != Vector3.zero && state)
                {
                    UpdateTargetAnimator((int)CrosshairType.Default);
                    state = false;
                }
            }

            float minDistance = 0;
            GameObject target = GetTheNearestPoint(ref minDistance);
            if (Mathf.Approximately(minDistance, 0) && _selectedPoint != null)
            {
                yield break;
            }

            if (minDistance < _autoMoveDistance && target != null)
            {
                _selectedPoint = target;
                GoToPoint(_selectedPoint);
                yield break;
            }
            
            float goToTime = _returnTime;
            // New input during the wait ends it early without snapping. For example, with
            // _returnTime 1, touching again after 0.4 s cancels the return.
            while (goToTime > 0 && !IsThereInput())
            {
                goToTime -= GameTime.DeltaTime;
                yield return null;
            }

            if (goToTime <= 0)
            {
                GoToPoint(_selectedPoint);
            }
        }

        /// <summary>
        /// Returns the view whose Rotation is closest to -_rotation, using plain Euclidean distance
        /// in degrees with no wrap-around. For example, a point at (10,20) with _rotation (-10,-15)
        /// is 5 away. With no views it returns null and a distance of -1.
        /// </summary>
        private GameObject GetTheNearestPoint(ref float bestDistance)
        {
            GameObject nearestPoint = null;
            bestDistance = -1;
            foreach (GameObject globePoint in _points)
            {
                float distance = Vector2.Distance(globePoint.GetComponent<GlobePoint>().Rotation, -_rotation);
                if (nearestPoint == null || distance < bestDistance)
                {
                    bestDistance = distance;
                    nearestPoint = globePoint;
                }
            }

            return nearestPoint;
        }

        /// <summary>
        /// Cancels any running snap before starting a new one, so the two never fight over the
        /// globe rotation.
        /// </summary>
        private void GoToPoint(GameObject point, float time = 0.2f, bool soundOn = true)
        {
            StopGoToPoint();
            _goToPointCoroutine = StartCoroutine(GoToPointCoroutine(point, time, soundOn));
        }

        private void StopGoToPoint()
        {
            if (_goToPointCoroutine == null)
            {
                return;
            }
            StopCoroutine(_goToPointCoroutine);
            _goToPointCoroutine = null;
        }

        /// <summary>
        /// Waits for the pointer to be released and the camera to be enabled, then turns the globe
        /// from _rotation to face the point over time, in the shorter direction. For example, from
        /// 170 to -170: Repeat gives 190 and 170, so it lerps 170→190 and ends at -170, the same
        /// orientation. The null checks catch a view destroyed mid-snap.
        /// </summary>
        private IEnumerator GoToPointCoroutine(GameObject point, float time, bool soundOn)
        {
            if (point == null)
            {
                yield break;
            }

            while (IsThereInput())
            {
                yield return null;
            }

            while (!_camera.enabled)
            {
                yield return null;
            }

            if (soundOn)
            {
                CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", SoundManager.ActionE.GlobeTargetFixation);
            }
            UpdateTargetAnimator((int)CrosshairType.Default);
            var globePoint = point.GetComponent<GlobePoint>();
            Vector2 targetRotation = globePoint.Rotation;
            targetRotation *= -1f;
            float timer = 0f;
            while (timer < time)
            {
                if (globePoint == null)
                {
                    yield break;
                }
                timer += GameTime.DeltaTime;
                if (timer > time)
                {
                    timer = time;
                }

                var fakeRotation = new Vector2(targetRotation.x, targetRotation.y);

                var distanceX = Mathf.Abs(targetRotation.x - _rotation.x);
                if (distanceX > 180)
                {
                    float target = Mathf.Repeat(targetRotation.x, 360);
                    float start = Mathf.Repeat(_rotation.x, 360);
                    float d = target - start;
                    fakeRotation.x =  _rotation.x + d;
                }
                Rotate(_globe.transform, Vector2.Lerp(_rotation, fakeRotation, timer / time));
                yield return null;
            }

            if (globePoint == null)
            {
                yield break;
            }

            // _rotation is updated only here, after the snap ends, so every lerp step above starts
            // from the same value.
            globePoint.Select();
            Rotate(_globe.transform, targetRotation);
            _rotation = targetRotation;
            UpdateTargetAnimator(globePoint);
            _goToPointCoroutine = null;
        }

        /// <summary>
        /// Adds the delta and normalises it. For example, yaw 175 plus 10 becomes -175, and pitch
        /// is kept within ±89.
        /// </summary>
        private void UpdateRotation(Vector2 rotation)
        {
            _rotation += rotation;
            _rotation = NormolizeRotation(_rotation);
            Rotate(_globe.transform, _rotation);
        }

        /// <summary>
        /// Resets to the parent's rotation, then applies yaw about world up followed by pitch about
        /// world left, in degrees. RotateInverse below applies the same two turns in the opposite
        /// order.
        /// </summary>
        private void Rotate(Transform rotated, Vector2 rotation)
        {
            rotated.rotation = rotated.parent.rotation;
            rotated.Rotate(Vector3.up, rotation.x, Space.World);
            rotated.Rotate(Vector3.left, rotation.y, Space.World);
        }

        private void RotateInverse(Transform rotated, Vector2 rotation)
        {
            rotated.rotation = rotated.parent.rotation;
            rotated.Rotate(Vector3.left, rotation.y, Space.World);
            rotated.Rotate(Vector3.up, rotation.x, Space.World);
        }

        /// <summary>
        /// Needs a touch or the left mouse button, plus a true _touchState, while no zoom is
        /// running.
        /// </summary>
        private bool IsThereInput()
        {
            return (Input.touches.Length > 0 || Input.GetMouseButton(0)) && _touchState && !_isInputDisabled;
        }

        private Vector3 GetInputPosition()
        {
            // Uses the first touch, or the mouse, and scales the position into texture pixels so
            // the ray matches the camera's render target.
            return (Input.touches.Length > 0 ? (Vector3)Input.touches[0].position : Input.mousePosition) * GetRatio();
        }

        /// <summary>
        /// Texture width over screen width. For example, a 960 px texture on a 1920 px screen gives
        /// 0.5. Without a texture it is 1.
        /// </summary>
        private float GetRatio()
        {
            return _texture == null
                ? 1f
                : (float)_texture.width / Screen.width;
        }

        /// <summary>
        /// Sums the deltas of all current touches, converts each axis to inches and applies
        /// _sensitivity.
        /// </summary>
        private Vector2 GetInputDelta()
        {
            Vector2 delta = Vector2.zero;
            for (int i = 0; i < Input.touches.Length; i++)
            {
                delta += Input.touches[i].deltaPosition;
            }
            return new Vector2(delta.x.GetInch() * _sensitivity, delta.y.GetInch() * _sensitivity);
        }

        /// <summary>
        /// True only when the base globe exists and a parent GlobeWidget (inactive ones included)
        /// reports rotation mode.
        /// </summary>
        private bool IsWidgetInRotationMode()
        {
            if (BaseGlobe == null)
            {
                return false;
            }
            var widget = BaseGlobe.transform.GetComponentInParent<GlobeWidget>(true);
            return widget != null && widget.IsInRotationMode;
        }

        /// <summary>
        /// Wraps yaw into [-180, 180) and clamps pitch to [-89, 89]. For example, yaw 190 becomes
        /// -170 and pitch 95 becomes 89.
        /// </summary>
        public static Vector2 NormolizeRotation(Vector2 rotation)
        {
            rotation.x = (Mathf.Repeat(rotation.x + 180, 360) - 180);
            rotation.y = Mathf.Clamp(rotation.y, -89, MAX_VERTICAL_DEGREE);
            return rotation;
        }

        /// <summary>
        /// Inspector entry that pairs a point type with its prefab.
        /// </summary>
        [Serializable]
        public class PointItem
        {
            public GlobePoints.TypeE Type;
            public GameObject PointPrefab;
        }

        /// <summary>
        /// Inspector entry that pairs a terror complexity with its prefab.
        /// </summary>
        [Serializable]
        public class TerrorPointItem
        {
            public int TerrorLevel;
            public GameObject PointPrefab;
        }

        /// <summary>
        /// Root pose for Transition: world position and uniform local scale.
        /// </summary>
        public class GlobePosition
        {
            public Vector3 Position;
            public Vector3 Scale;
        }
    }
}
