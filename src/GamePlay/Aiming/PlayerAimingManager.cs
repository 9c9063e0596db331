/*
 * Turns touch drags into the player's aim ray and switches between three aiming modes: psi power,
 * sniper zoom and the common rifle mode with target locking. Start subscribes every handler to
 * CommandsStreams.Main. Update then reads touches in UpdateInputInfo, picks a mode, and each mode
 * rebuilds the ray through SetPlayerTargetRay or AimAtTarget. Both of those publish the ray, store
 * it on the player unit and send it to the connector. Yaw is kept relative to the movement facing
 * from GetCurrentPointAngle, so body turns carry the aim with them. Shared state includes the held
 * rifle target, a lag queue for the laser and the sniper magnet offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using GamePlay;
using GamePlay.Aiming;
using GamePlay.BattleHUD;
using Network;
using ServerData;
using static ServerData.Item.Psi;
using ServerSide.Time;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Yarx;
using Yarx.Subjects;
using GameTime = ServerSide.Time.GameTime;
using Object = System.Object;
using Ray = UnityEngine.Ray;
using Utils = Assets.Scripts.Common.Utils;

namespace GamePlay.Aiming
{
    public partial class PlayerAimingManager : MonoBehaviour
    {
        private Vector3 _mousePosition;
        private Vector3 _prevTargetPosition;
        /// <summary>
        /// Captured once in OnZoomIn and used as the ray origin for the whole zoom, so the sniper
        /// ray does not follow the animated fire bone.
        /// </summary>
        private Vector3 _sniperFireBonePosition;

        /// <summary>
        /// Published with the new ray every time SetPlayerTargetRay or AimAtTarget rebuilds it.
        /// </summary>
        public const string EVENT_TARGET_RAY_CHANGED = "playerAimingManager.targetRayChanged";

        public const string EVENT_FOCUS_ON_POINT = "playerAimingManager.focusOnPoint";

        public const string EVENT_AIM_AT_TARGET = "playerAimingManager.aimAtTarget";

        public const string EVENT_PLAYER_SENSITIVITY_CHANGED = "PlayerAimingManager.EventPlayerSensitivityChanged";
        /// <summary>
        /// PlayerPrefs key that GetDefaultSensitivityValue reads before falling back to the
        /// midpoint of the server range.
        /// </summary>
        public const string PREFS_PLAYER_SENSITIVITY = "playerAimingManager.PrefsPlayerSensitivity";

        public const string EVENT_CURRENT_TARGET = "PlayerAimingManager.EventCurrentTarget";

        public const string EVENT_SET_ACTIVE = "PlayerAimingManager.EventSetActive";
        public const string EVENT_SMOOTH_ROTATION_STATE_CHANGED = "PlayerAimingManager.EventSmoothRotationStateChanged";

        /// <summary>
        /// The total yaw arc. Relative yaw is clamped to plus or minus half of it, so 80 allows 40
        /// degrees to either side of the movement facing.
        /// </summary>
        [Range(10, 179)]
        [SerializeField] private float _horizontalRange = 80;
        [SerializeField, Range(0, 90)] public float _downRange = 17;
        [SerializeField, Range(0, 90)] public float _upRange = 20;
        /// <summary>
        /// Only UpdateForSniperRifle uses these, clamping pitch to [-_sniperDownRange,
        /// _sniperUpRange]. _downRange and _upRange go to the target search instead.
        /// </summary>
        [Range(0, 90), SerializeField] public float _sniperDownRange = 17;
        [Range(0, 90), SerializeField] public float _sniperUpRange = 20;
        /// <summary>
        /// Fallback sensitivity that GetSensitivity uses when the current weapon has no positive
        /// Sensitivity of its own.
        /// </summary>
        [Range(1, 100), SerializeField] private float _sensitivity = 50;
        /// <summary>
        /// Maximum pitch change in degrees per second, applied through Mathf.MoveTowardsAngle
        /// unless the player is aiming a consumable.
        /// </summary>
        [SerializeField] private float _verticalVelocity = 1;

        /// <summary>
        /// UpdateState combines this with _isEnabled, so the component runs only when it is not
        /// paused and no grenade or launcher is active.
        /// </summary>
        private bool _isPaused = false;

        private bool _isEnabled = true;

        private CompositeDisposable _subscriptions;

        private Unit _playerUnit;

        /// <summary>
        /// Finger ids whose touch began right of 40% of the screen width. Only these fingers feed
        /// the aim delta.
        /// </summary>
        private readonly HashSet<int> _touchIds = new HashSet<int>();

        private bool _isSniperAiming = false;

        private TargetManager _targetManager;

        /// <summary>
        /// Yaw is stored relative to the movement facing and clamped to half of _horizontalRange.
        /// Pitch is an absolute Euler x angle normalised to [-180, 180].
        /// </summary>
        private float _rotationYaw = 0;
        private float _rotationPitch = 0;

        /// <summary>
        /// Distance-based factor from CalculateSensitivityMultiplier, read by GetInch. Update
        /// resets it to 1 after converting input, so each frame's touch conversion uses the
        /// previous frame's value.
        /// </summary>
        private float _sensitivityMultiplier = 1;

        private ServerData.Storage _storage;

        /// <summary>
        /// Handed to TargetManager inside every TargetPositionInfo query.
        /// </summary>
        private readonly Dictionary<Transform, GizmoTargetInfo> _gizmosTargets = new Dictionary<Transform, GizmoTargetInfo>();

        private AimAssistTarget _prevTarget;

        /// <summary>
        /// Sniper magnet offset: how far the locked target moved last frame, scaled by the magnet
        /// sensitivity. It is added to the aim point on the next frame.
        /// </summary>
        private Vector3 _targetOffset = Vector3.zero;

        /// <summary>
        /// Registered aim-assist targets, kept to one entry per Unit.Id by
        /// OnAimAssistTargetRegister. GetNearestSniperTarget searches them.
        /// </summary>
        private readonly List<AimAssistTarget> _targets = new List<AimAssistTarget>();

        private SniperAimMagnetSettings _sniperSettings;

        private SniperFovSetting _sniperForSettings;

        public float Range { get { return _horizontalRange; } }

        private Camera _gameCamera;

        private bool _locked;
        private bool _disabled;
        private int _currentAmmoCount;

        /// <summary>
        /// These defaults are replaced in Start by values from FightSettings.
        /// </summary>
        private float _inputDetectTime = 0.2f;
        private float _inputDetectSensitivity = 1f;

        /// <summary>
        /// Makes the first SendTargetRay send a full message. After that, the previously sent ray
        /// and rotation are passed by reference to build later messages.
        /// </summary>
        private bool _firstSendData = true;
        private Ray _lastTargetRay;
        private Quaternion _lastRotation;

        private AimAssistTarget _prevNearestTarget;
        /// <summary>
        /// Countdown that delays a sniper target switch. It is started by GetNearestSniperTarget
        /// when the nearest target differs from the held one.
        /// </summary>
        private float _changeTargetTimer;
        private bool _changeTimerActivated;
        /// <summary>
        /// Per-fraction flag set in OnContentLoad. UpdateForCommon locks a rifle target only when
        /// it is true.
        /// </summary>
        private bool _autoAiming;

        private BattleSettings _battleSettings;
        private HudCanvasController _hudCanvas;
        private GameObject _rifleTargetLabel;
        /// <summary>
        /// Toggled by ChangeInputState only after the drag has stayed above or below the detect
        /// threshold for _inputDetectTime seconds.
        /// </summary>
        private bool _userInputDetected;
        private IAimingTarget _rifleTarget;
        private float _angleOffset;
        /// <summary>
        /// Drag accumulated while a rifle target is held. It is passed to the target search as an
        /// angle offset and reset to 0 when the target is released or the drag stops.
        /// </summary>
        private float _targetAngle;
        private float _rifleBreakTargetTime;
        private bool _isDragging;
        private bool _blendToTargetActivated;
        private float _startBlendTime;
        /// <summary>
        /// Sum of converted drag deltas during the current drag, reset to 0 when no tracked finger
        /// remains. NeedToResetCurrentTarget compares it with BreakTargetDistance.
        /// </summary>
        private float _totalDragDistance;
        private bool _isPsiAiming;
        private bool _forceChangeTarget;
        private float _autoAimingTimer;
        private Camera _uiCamera;
        /// <summary>
        /// Reusable buffer that AutoAim clears on every call. The initial capacity of 2 only sizes
        /// the first allocation.
        /// </summary>
        private readonly List<AimAssistTarget> _assistsList = new List<AimAssistTarget>(2);
        /// <summary>
        /// Sticky flag that becomes true on the first nonzero delta. No shown code clears it, so
        /// afterwards it only requires _isDragging for a target change.
        /// </summary>
        private bool _nonZeroDelta;
        private bool _isPsiRay;
        private AimingLaser _aimingLaser;
        private bool _isFullReloading;
        private bool _updateHighlight;
        private float _updateHighlightStartTime;
        /// <summary>
        /// Lowest and highest fire-bone heights above RotationRoot seen since the current target
        /// was locked. Their midpoint is the baseline for the laser sway.
        /// </summary>
        private float _minRifleHeight;
        private float _maxRifleHeight;
        private InputInfo _input;
        /// <summary>
        /// Delay line for the laser end point. Each frame one position is enqueued and one
        /// dequeued, so the laser trails the target by the number of frames filled at lock time.
        /// </summary>
        private Queue<Vector3> _rifleTargetPositions = new Queue<Vector3>();
        /// <summary>
        /// Computed once in Start, so later sensitivity changes do not alter it. It is the
        /// raw-pixel threshold that UpdateInputInfo uses to report a swipe.
        /// </summary>
        private float _swipeDistance;
        private float _playerSensitivityMultiplier;
        private bool _cutScene;
        private bool _isActive = true;

        public Unit PlayerUnit
        {
            // Caches the player unit. Unity's bool conversion treats a destroyed unit as false,
            // which makes it look the unit up again.
            get { return _playerUnit ? _playerUnit : (_playerUnit = Unit.GetPlayerUnit()); }
        }

        private bool _hasTargetInPrevFrame;
        private bool _isGameActive;
        private AimAssistTarget _lastNearestSniperTarget;
        private bool _prevTargetIsDeadOrImmortal;
        private bool _smoothRotationActivated;
        /// <summary>
        /// The setter also publishes the new state on every assignment, which is why callers check
        /// the current value before setting it.
        /// </summary>
        public bool SmoothRotationActivated { get { return _smoothRotationActivated; } private set { _smoothRotationActivated = value; CommandsStreams.Main.OnNext(EVENT_SMOOTH_ROTATION_STATE_CHANGED, value); } }

        // Use this for initialization
        public void Start()
        {
            // Storage must be fetched before the subscriptions and settings below, because the
            // handlers and the settings reads rely on it.
            _storage = ServerData.Storage.GetStorage();
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<float, WeaponKinds>("PlayerController.ZoomIn", OnZoomIn),
                CommandsStreams.Main.Subscribe("PlayerController.ZoomOut", OnZoomOut),
                CommandsStreams.Main.Subscribe<Vector3>(EVENT_FOCUS_ON_POINT, FocusOnPoint),
                CommandsStreams.Main.Subscribe<Vector3>(EVENT_AIM_AT_TARGET, AimAtTarget),
                CommandsStreams.Main.Subscribe<ConsumableData>("Connector.consumableChanged", OnConsumableChanged),
                CommandsStreams.Main.Subscribe<bool>("PauseController.PauseStateChanged", OnPauseStateChanged),
                CommandsStreams.Main.Subscribe<AimAssistTarget>("AimAssistTarget.EventRegister", OnAimAssistTargetRegister),
                CommandsStreams.Main.Subscribe<LockAiming>("Connector.lockAiming", OnLockAiming),
                CommandsStreams.Main.Subscribe<AimAssistTarget>("AimAssistTarget.EventUnregister", OnAimAssistTargetUnregister),
                CommandsStreams.Main.Subscribe<AmmoCountData>("Connector.ammoCountChanged", OnAmmoCountChanged),
                CommandsStreams.Main.Subscribe<PsiPropertiesE>("PsiAimingConeController.EventStartPsiAiming", OnEventStartPsiAiming),
                CommandsStreams.Main.Subscribe("PsiAimingConeController.EventEndPsiAiming", OnEventEndPsiAiming),
                CommandsStreams.Main.Subscribe<StartGameData>("Connector.startGame", OnStartGame),
                CommandsStreams.Main.Subscribe<Unit, bool>("Unit.EventRunningStateChange", OnEventRunningStateChange),
                CommandsStreams.Main.Subscribe("PsiRayController.ClientStartRay", OnStartRay),
                CommandsStreams.Main.Subscribe("PsiRayController.ClientStopRay", OnStopRay),
                CommandsStreams.Main.Subscribe<AcceptData>("Connector.contentLoad", OnContentLoad),
                CommandsStreams.Main.Subscribe<ReloadData>("Connector.startReload", OnStartReload),
                CommandsStreams.Main.Subscribe<float>(EVENT_PLAYER_SENSITIVITY_CHANGED, OnEventPlayerSensitivityChanged),
                CommandsStreams.Main.Subscribe<int, Unit>("Unit.EventStunStateChange", OnStunStateChange),
                CommandsStreams.Main.Subscribe<HpData>("Connector.hit", OnHpChanged),
                CommandsStreams.Main.Subscribe("TimelineCutScenePlayer.eventCutScenePlayStarted", OnCutScenePlayStarted),
                CommandsStreams.Main.Subscribe("TimelineCutScenePlayer.eventCutScenePlayFinished", OnCutScenePlayFinished),
                CommandsStreams.Main.Subscribe<Action<IAimingTarget>>(EVENT_CURRENT_TARGET, OnGetCurrentTarget),
                CommandsStreams.Main.Subscribe<bool>(EVENT_SET_ACTIVE, OnEventSetActive),
                CommandsStreams.Main.Subscribe<HudStateData>("Connector.hudStateChanged", OnHudStateChange),
                CommandsStreams.Main.Subscribe<GameOverData>("Connector.gameOver", OnGameOver),
            };

            // These FightSettings values tune the hysteresis in ChangeInputState.
            _inputDetectTime = _storage.FightSettings.InputDetectTime;
            _inputDetectSensitivity = _storage.FightSettings.InputDetectSensitivity;

            _targetManager = gameObject.GetComponentAlways<TargetManager>();
            _gameCamera = Utils.GetFromStream<Camera>("TopDownCameraManager.EventGetCamera");

            // Keeps an existing reference and asks BattleManager through the stream only when the
            // field is empty.
            _sniperSettings = _sniperSettings ? _sniperSettings : _sniperSettings = Utils.GetFromStream<SniperAimMagnetSettings>("BattleManager.EventGetSniperSettings");

            _battleSettings = BattleSettings.Get();
            _sniperForSettings = new SniperFovSetting(_storage.WeaponSettings);

            _hudCanvas = Utils.GetFromStream<HudCanvasController>("HudCanvasController.EventGetHudCanvas");
            // The target label is a HUD element created under ContainerDeath. The laser is a
            // separate scene object, and both stay hidden until a rifle target is held.
            _rifleTargetLabel = Instantiate(_battleSettings.AssaultRifleSettings.TargetLabelPrefab, _hudCanvas.ContainerDeath.transform, false);
            _aimingLaser = Instantiate(_battleSettings.AssaultRifleSettings.TargetLaserPrefab).GetComponent<AimingLaser>();
            _rifleTargetLabel.SetVisible(false);

            _playerSensitivityMultiplier = GetDefaultSensitivityValue();

            // GetInch multiplies by _playerSensitivityMultiplier, so dividing here cancels it. The
            // swipe threshold is then set from MinSwipeDistance in pixels with the player
            // preference removed.
            _swipeDistance = GetInch(((int)_storage.FightSettings.MinSwipeDistance).GetPixels()) / _playerSensitivityMultiplier;
        }

        /// <summary>
        /// Clearing this flag makes Update return early and makes OnConsumableChanged ignore
        /// changes until the HUD enters the Game state again.
        /// </summary>
        private void OnGameOver(GameOverData data)
        {
            _isGameActive = false;
        }

        /// <summary>
        /// Only the Game state turns aiming on. Other HUD states leave the flag as it is.
        /// </summary>
        private void OnHudStateChange(HudStateData data)
        {
            if (data.State == HudStateData.HudState.Game)
            {
                _isGameActive = true;
            }
        }

        /// <summary>
        /// Static entry point that reaches the instance only through the stream, so callers need no
        /// reference to it.
        /// </summary>
        public static void SetActivated(bool value)
        {
            CommandsStreams.Main.OnNext(EVENT_SET_ACTIVE, value);
        }

        /// <summary>
        /// Deactivating hides the laser and label at once, because the early return in Update would
        /// otherwise leave them as they were last drawn.
        /// </summary>
        private void OnEventSetActive(bool value)
        {
            _isActive = value;
            if (!value)
            {
                _aimingLaser.gameObject.SetActive(false);
                _rifleTargetLabel.SetVisible(false);
            }
        }

        /// <summary>
        /// Synchronous query answered by OnGetCurrentTarget through a callback. It returns the held
        /// rifle target, which may be null.
        /// </summary>
        public static IAimingTarget GetTarget()
        {
            return Utils.GetFromStream<IAimingTarget>(EVENT_CURRENT_TARGET);
        }

        private void OnGetCurrentTarget(System.Action<IAimingTarget> callback)
        {
            callback.Invoke(_rifleTarget);
        }

        private void OnCutScenePlayStarted()
        {
            _cutScene = true;
        }

        private void OnCutScenePlayFinished()
        {
            _cutScene = false;
        }

        /// <summary>
        /// The laser is hidden only when this hit reports the player's health as approximately
        /// zero. Hits on other units are ignored.
        /// </summary>
        private void OnHpChanged(HpData data)
        {
            if (data.TargetId == PlayerUnit.Id && Mathf.Approximately(data.Health, 0))
            {
                _aimingLaser.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// For the player only, the laser is shown when the state is 0 and hidden for any other
        /// value.
        /// </summary>
        private void OnStunStateChange(int state, Unit unit)
        {
            if (unit.IsPlayer)
            {
                _aimingLaser.gameObject.SetActive(state == 0);
            }
        }

        /// <summary>
        /// Uses the stored preference if one exists. Otherwise it takes the midpoint of
        /// SensitivityMultiplierRange, so a range of 0.5 to 1.5 yields 1.0.
        /// </summary>
        public static float GetDefaultSensitivityValue()
        {
            if (PlayerPrefs.HasKey(PREFS_PLAYER_SENSITIVITY))
            {
                return PlayerPrefs.GetFloat(PREFS_PLAYER_SENSITIVITY);
            }
            else
            {
                var range = ServerData.Storage.GetStorage().FightSettings.SensitivityMultiplierRange;
                var defaultValue = Mathf.Lerp(range.Min, range.Max, 0.5f);
                return defaultValue;
            }
        }

        private void OnEventPlayerSensitivityChanged(float value)
        {
            _playerSensitivityMultiplier = value;
        }

        /// <summary>
        /// Only a submachine gun reload whose Time equals its ReloadTime counts as full. The flag
        /// is cleared by a coroutine after ReloadTime seconds and hides the laser meanwhile.
        /// </summary>
        private void OnStartReload(ReloadData data)
        {
            if (Mathf.Approximately(data.Time, data.ReloadTime) && data.Type == ServerData.WeaponKinds.submachine_gun)
            {
                _isFullReloading = true;
                StartCoroutine(Utils.CreateDelayedEnumerator(() => { _isFullReloading = false; }, data.ReloadTime));
            }
        }

        private void OnStopRay()
        {
            _isPsiRay = false;
        }

        private void OnStartRay()
        {
            _isPsiRay = true;
        }

        /// <summary>
        /// Reads the auto-aiming flag from the fraction of the loaded local game. It stays false
        /// until content has loaded.
        /// </summary>
        private void OnContentLoad(AcceptData data)
        {
            _autoAiming = _storage.GetLocalGame(data.GameId).GetFraction().AutoAiming;
        }

        /// <summary>
        /// Ignores other units and drives the label animator's inMotion flag from the player's
        /// running state.
        /// </summary>
        private void OnEventRunningStateChange(Unit unit, bool isRunning)
        {
            if (PlayerUnit.Id != unit.Id) return;
            _rifleTargetLabel.GetComponent<Animator>().SetBool("inMotion", isRunning);
        }

        /// <summary>
        /// Caches the UI camera and looks it up again when the cached reference is missing or
        /// destroyed.
        /// </summary>
        public Camera GetUICamera()
        {
            return _uiCamera ? _uiCamera : _uiCamera = UiCamera.GetUiCamera();
        }

        private void OnEventEndPsiAiming()
        {
            _isPsiAiming = false;
        }

        private void OnEventStartPsiAiming(PsiPropertiesE properties)
        {
            _isPsiAiming = true;
        }

        private void OnStartGame(StartGameData data)
        {
        }

        private void OnEnable()
        {
            _mousePosition = Input.mousePosition;
        }

        private void OnLockAiming(LockAiming lockConsumablesData)
        {
            _locked = lockConsumablesData.ShouldLock;
        }

        /// <summary>
        /// Registration is deduplicated by Unit.Id, so a second component for the same unit is
        /// dropped rather than listed twice.
        /// </summary>
        private void OnAimAssistTargetRegister(AimAssistTarget target)
        {
            var targetExist = _targets.Any(assistTarget => assistTarget.Unit.Id == target.Unit.Id);
            if (targetExist)
            {
                return;
            }

            _targets.Add(target);
        }

        /// <summary>
        /// Removal is by reference. A duplicate that registration refused was never in the list, so
        /// removing it changes nothing.
        /// </summary>
        private void OnAimAssistTargetUnregister(AimAssistTarget target)
        {
            _targets.Remove(target);
        }

        private void OnEndDrag(PointerEventData eventData)
        {
            _isDragging = false;
        }

        private void OnBeginDrag(PointerEventData eventData)
        {
            _isDragging = true;
            _userInputDetected = true;
        }


        public void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnDrag(Object eventData)
        {
        }

        /// <summary>
        /// Zoom events for other weapon kinds are ignored. For the sniper rifle it snaps to the
        /// nearest assist target and picks a FOV from that target's distance.
        /// </summary>
        private void OnZoomIn(float fov, WeaponKinds type)
        {
            if (type != WeaponKinds.sniper_rifle) return;

            // Stores the fire-bone position once, and UpdateForSniperRifle uses it as the ray
            // origin until zoom-out.
            _sniperFireBonePosition = PlayerUnit.GetFireBonePosition();

            Vector3 targetPosition;

            //Выполняем автонаведение на цель
            if (AutoAim(out targetPosition))
            {
                // Snaps the ray onto the assist target first, so GetNearestSniperTarget ranks
                // targets against the corrected view.
                AimAtTarget(targetPosition);
                _lastNearestSniperTarget = GetNearestSniperTarget();
            }

            _isSniperAiming = true;
            _aimingLaser.gameObject.SetActive(false);

            // If AutoAim found nothing, _lastNearestSniperTarget keeps whatever an earlier call
            // set. The FOV then comes from that target, or from the passed fov when it is null.
            if (_lastNearestSniperTarget != null)
            {
                var distance = Vector3.Distance(_lastNearestSniperTarget.transform.position, PlayerUnit.transform.position);
                _gameCamera.fieldOfView = GetSniperTargetFov(distance);
            }
            else
            {
                _gameCamera.fieldOfView = fov;
            }
        }

        /// <summary>
        /// Points the current ray from its own origin at the target and turns the result back into
        /// the stored yaw and pitch. Later drag deltas then continue from this direction rather
        /// than jumping back.
        /// </summary>
        private void AimAtTarget(Vector3 target)
        {
            var playerUnit = Unit.GetPlayerUnit();
            if (playerUnit == null) return;

            var ray = playerUnit.TargetRay;

            ray.direction = (target - ray.origin).normalized;
            playerUnit.TargetRay = ray;

            var rotation = Quaternion.LookRotation(ray.direction);
            // Euler x lies in [0, 360). Looking 10 degrees upward gives 350, which
            // NormalizeRotation turns into -10.
            _rotationPitch = rotation.eulerAngles.x;
            _rotationYaw = rotation.eulerAngles.y;

            _rotationYaw = NormalizeRotation(_rotationYaw);
            _rotationPitch = NormalizeRotation(_rotationPitch);

            // Converts absolute yaw into yaw relative to the movement facing. For example, a look
            // yaw of 100 with the body facing 60 stores 40. The clamp is applied later, by the
            // next mode update.
            _rotationYaw -= GetCurrentPointAngle();
            _rotationYaw = NormalizeRotation(_rotationYaw);
            _rotationPitch = NormalizeRotation(_rotationPitch);

            SendTargetRay(ray, rotation);

            // The body only turns toward the target while standing or aiming a consumable. The ray
            // itself is always updated.
            if (playerUnit.CurrentPose == Pose.Stand || playerUnit.IsConsumableAiming)
            {
                playerUnit.SetRotation(rotation);
            }

            CommandsStreams.Main.OnNext(EVENT_TARGET_RAY_CHANGED, ray);
            playerUnit.TargetRay = ray;
        }

        /// <summary>
        /// Builds a network message for the ray and rotation. It is sent with id 1028 only when
        /// data.IsDirty() returns true.
        /// </summary>
        private void SendTargetRay(Ray ray, Quaternion rotation)
        {
            TargetRayData data;

            // The first call creates the message from the full ray and rotation and seeds the
            // stored previous values.
            if (_firstSendData)
            {
                _lastTargetRay = ray;
                _lastRotation = rotation;
                _firstSendData = false;
                data = TargetRayData.Create(ray, rotation);
            }
            else
            {
                // Later calls pass the previously sent values by reference to SetTargetRay and
                // SetRotation.
                data = TargetRayData.Create();
                data.SetTargetRay(ray, ref _lastTargetRay);
                data.SetRotation(rotation, ref _lastRotation);
            }

            if (data.IsDirty())
            {
                CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", 1028, data);
            }
        }

        /// <summary>
        /// Turns only the yaw toward the point, relative to the movement facing. Pitch and the ray
        /// are left for the next Update to rebuild.
        /// </summary>
        private void FocusOnPoint(Vector3 focusPosition)
        {
            var currentAngle = GetCurrentPointAngle();
            var playerPosition = PlayerUnit.transform.position;
            var lookRotation = Quaternion.LookRotation(focusPosition - playerPosition);
            _rotationYaw = NormalizeRotation(lookRotation.eulerAngles.y - currentAngle);
        }

        /// <summary>
        /// Returns the movement manager's facing yaw normalised to [-180, 180], or 0 when there is
        /// no player unit.
        /// </summary>
        private float GetCurrentPointAngle()
        {
            var playerUnit = PlayerUnit;
            if (playerUnit == null) return 0;

            var movementManager = PlayerMovementManager.Get();

            return NormalizeRotation(movementManager.GetRotation().eulerAngles.y);
        }

        /// <summary>
        /// Consumable changes are ignored until the HUD is in the Game state.
        /// </summary>
        private void OnConsumableChanged(ConsumableData data)
        {
            if (!_isGameActive)
            {
                return;
            }

            // A grenade or launcher disables the whole component while active, so Unity stops
            // calling Update until it is released.
            if (data.Type.IsOneOf(ConsumableType.Grenade, ConsumableType.Launcher))
            {
                _isEnabled = !data.IsActive;
                UpdateState();
            }
            if (data.Type.IsOneOf(ConsumableType.Launcher, ConsumableType.PsiPower))
            {
                _aimingLaser.gameObject.SetActive(!data.IsActive);
            }
        }

        private void OnPauseStateChanged(bool state)
        {
            _isPaused = state;
            UpdateState();
        }

        /// <summary>
        /// Combines both flags, so unpausing cannot re-enable aiming while a grenade is still
        /// active.
        /// </summary>
        private void UpdateState()
        {
            enabled = !_isPaused && _isEnabled;
        }

        /// <summary>
        /// Wraps an angle into [-180, 180] with repeated steps of 360. For example, 370 becomes 10
        /// and -190 becomes 170, while 180 and -180 stay as they are.
        /// </summary>
        public static float NormalizeRotation(float value)
        {
            while (value > 180)
            {
                value -= 360;
            }

            while (value < -180)
            {
                value += 360;
            }

            return value;
        }

        private void OnZoomOut()
        {
            _isSniperAiming = false;
            _targetOffset = Vector3.zero;
            _prevNearestTarget = null;
        }

        /// <summary>
        /// Finds the assist target whose centre lies nearest the current ray within the auto-aim
        /// cone. If the ray misses that target's radius, it returns the radius point facing the
        /// ray.
        /// </summary>
        private bool AutoAim(out Vector3 targetPosition)
        {
            targetPosition = Vector3.zero;

            var target = _rifleTarget as MonoBehaviour;

            _assistsList.Clear();

            // With no held target, or a held target that is dead or destroyed, it asks every
            // assist target through the stream and keeps those that are alive or have no unit.
            // Otherwise it uses the held target's own child assist components.
            if (target == null || !_rifleTarget.IsAlive)
            {
                CommandsStreams.Main.OnNext<System.Action<AimAssistTarget>>("AimAssistTarget.EventGetAssistTarget", candidate =>
                {
                    if (candidate.Unit == null || candidate.Unit.IsAlive)
                    {
                        _assistsList.Add(candidate);
                    }
                });
            }
            else
            {
                // Casting to MonoBehaviour above makes the null check use Unity's equality, so a
                // destroyed target takes the stream branch and IsAlive is never read on it.
                target.GetComponentsInChildren(_assistsList);
            }

            if (_assistsList.Count == 0)
            {
                return false;
            }

            var playerUnit = Unit.GetPlayerUnit();

            targetPosition = Vector3.zero;
            var storage = ServerData.Storage.GetStorage();

            var ray = playerUnit.TargetRay;
            // Cone test uses cosines: a 10 degree auto-aim angle gives about 0.985, so only
            // candidates whose direction has a dot product of at least 0.985 with the ray pass.
            var maxAngleCos = Mathf.Cos(storage.WeaponSettings.WeaponAutoAimingAngle * Mathf.Deg2Rad);
            AimAssistTarget nearestTarget = null;
            Vector3 nearestTargetPosition = Vector3.zero;

            var minDistance = float.MaxValue;

            foreach (var assistTarget in _assistsList)
            {
                if (assistTarget.Unit != null && assistTarget.Unit.GroupId == playerUnit.GroupId)
                {
                    // Same-group and out-of-cone candidates are skipped, so later candidates in
                    // the list are still considered.
                    continue;
                }

                var direction = (assistTarget.transform.position - ray.origin).normalized;

                var dot = Vector3.Dot(direction, ray.direction);
                if (dot < maxAngleCos)
                {
                    continue;
                }

                // Projects the candidate centre onto the ray line. Distance to that point is the
                // perpendicular miss distance, and the smallest miss wins.
                var projectionPoint = Vector3.Project(assistTarget.transform.position - ray.origin, ray.direction) + ray.origin;

                var distance = Vector3.Distance(assistTarget.transform.position, projectionPoint);

                if (distance < minDistance)
                {
                    minDistance = distance;
                    nearestTarget = assistTarget;
                    nearestTargetPosition = projectionPoint;
                }
            }

            // When the ray already passes within the radius, nothing is corrected. For a miss of 3
            // and a radius of 1, the aim moves to the sphere point 1 unit from the centre toward
            // the ray.
            if (nearestTarget != null && minDistance > nearestTarget.Radius)
            {
                var offset = (nearestTargetPosition - nearestTarget.transform.position).normalized;

                targetPosition = nearestTarget.transform.position + offset * nearestTarget.Radius;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Ranks living, grouped assist targets by screen distance from the centre. It then applies
        /// a delay before letting the held sniper target switch.
        /// </summary>
        private AimAssistTarget GetNearestSniperTarget()
        {
            if (_targets.Count == 0) return null;

            var nearestTarget = _targets.First();

            //We want to target the center of the screen, which is 50% of width and 50% of height
            var centerPosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
            // Negative means no candidate has been measured yet. If every target is skipped, the
            // first registered target is kept as the result.
            var minDistance = -1f;

            foreach (var assistTarget in _targets)
            {
                // Skips targets with no unit, dead units and units with GroupId 0.
                if (assistTarget.Unit == null ||
                    !assistTarget.Unit.IsAlive ||
                    assistTarget.Unit.GroupId == 0)
                    continue;
                var targetPosition = _gameCamera.WorldToScreenPoint(assistTarget.transform.position).ToVector2();

                var sqrMagnitute = Vector2.Distance(centerPosition, targetPosition);

                if (sqrMagnitute < minDistance || minDistance < 0)
                {
                    minDistance = sqrMagnitute;
                    nearestTarget = assistTarget;
                }
            }

            _lastNearestSniperTarget = nearestTarget;

            //Отсекаем магнетизм до нужных объектов
            if (_prevNearestTarget != null)
            {
                // A different nearest target first arms the timer with TargetChangeTime. Each
                // later call subtracts GameTime.DeltaTime, and the switch happens on the first
                // call after it drops below zero.
                if (_prevNearestTarget != nearestTarget)
                {
                    //Таймер для переключения стрельбы
                    if (_changeTimerActivated)
                    {
                        if (_changeTargetTimer < 0)
                        {
                            _prevNearestTarget = nearestTarget;
                            _changeTimerActivated = false;
                        }
                        else
                        {
                            _changeTargetTimer -= GameTime.DeltaTime;
                        }
                    }
                    else
                    {
                        _changeTimerActivated = true;
                        _changeTargetTimer = _sniperSettings.TargetChangeTime;
                    }
                }
            }
            else
            {
                _prevNearestTarget = nearestTarget;
            }

            // Returns the held target, which can lag behind the raw nearest one stored in
            // _lastNearestSniperTarget.
            return _prevNearestTarget;
        }

        private void OnAmmoCountChanged(AmmoCountData data)
        {
            _currentAmmoCount = data.Ammo;
        }

        // Update is called once per frame
        public void Update()
        {
            // Nothing runs while aiming is locked by the server, disabled by the story,
            // deactivated or outside an active game.
            if (_locked || StoryController.IsAimingDisabled || !_isActive || !_isGameActive)
            {
                return;
            }

            // Touches are converted with the _sensitivityMultiplier left from last frame, because
            // the reset to 1 comes after this call.
            UpdateInputInfo();

            var delta = _input.Delta;

            _nonZeroDelta |= delta != Vector2.zero;

            ChangeInputState(delta);

            // Only a mode that finds a target sets a new multiplier below. Otherwise the next
            // frame's input uses 1.
            _sensitivityMultiplier = 1;

            if (PlayerUnit == null || PlayerUnit.Weapons.Count == 0)
            {
                return;
            }

            // Hidden every frame. Only the common mode shows it again, through
            // HighlightCurrentRiffleTarget, so psi and sniper modes never display it.
            _rifleTargetLabel.SetVisible(false);

            // Psi aiming or a psi ray takes priority over sniper zoom, and the common rifle mode
            // runs only when neither applies.
            if (_isPsiAiming || _isPsiRay)
            {
                UpdateForPsiPower(delta, _isPsiRay);
            }
            else if (_isSniperAiming)
            {
                UpdateForSniperRifle(delta);
            }
            else
            {
                UpdateForCommon(delta);
            }

            // An immortal held target keeps its lock but loses its label for this frame.
            if (_rifleTarget != null && _rifleTarget.IsImmortal)
            {
                _rifleTargetLabel.SetVisible(false);
            }

            var unit = _rifleTarget as Unit;

            // Drives the highlight power from TargetLaserCurve, using the time since
            // HighlightCurrentRiffleTarget added the highlight.
            if (_updateHighlight && unit != null && unit.HighlightController.IsHighlighted)
            {
                var newSettings = unit.HighlightController.AimingHighlightSettings.Lerp(unit.HighlightController.AimingHighlightSettings, 0);

                var timeSinceStart = GameTime.Time - _updateHighlightStartTime;

                var power = _battleSettings.AssaultRifleSettings.TargetLaserCurve.Evaluate(timeSinceStart);

                newSettings.Power = power;

                unit.HighlightController.SetHighlight(newSettings);
            }
        }

        /// <summary>
        /// Hysteresis: _userInputDetected flips only after the delta has been on the other side of
        /// _inputDetectSensitivity for _inputDetectTime. With 0.2 seconds and 0.05-second frames,
        /// it flips on about the fifth mismatching frame, and any agreeing frame resets the timer.
        /// </summary>
        private void ChangeInputState(Vector2 delta)
        {
            if (delta.magnitude <= _inputDetectSensitivity && _userInputDetected || delta.magnitude > _inputDetectSensitivity && !_userInputDetected)
            {
                if (_autoAimingTimer >= _inputDetectTime)
                {
                    _userInputDetected = !_userInputDetected;
                    _autoAimingTimer = 0;
                }
                else
                {
                    _autoAimingTimer += Time.deltaTime;
                }
            }
            else
            {
                _autoAimingTimer = 0;
            }
        }

        /// <summary>
        /// Common rifle mode. It accumulates yaw, finds or keeps a rifle target, moves pitch toward
        /// it, bends the ray horizontally toward it, and finally aims at the target directly or
        /// through smooth rotation.
        /// </summary>
        public void UpdateForCommon(Vector2 delta)
        {
            if (_rifleTarget != null)
            {
                if (!_isDragging)
                {
                    _targetAngle = 0;
                }
            }
            else
            {
                _targetAngle = 0;
            }

            // Relative yaw is clamped to plus or minus half the range, so with 80 degrees it stays
            // in [-40, 40] around the movement facing.
            _rotationYaw = Mathf.Clamp(NormalizeRotation(_rotationYaw + delta.x), -_horizontalRange * 0.5f, _horizontalRange * 0.5f);
            var yaw = NormalizeRotation(_rotationYaw + GetCurrentPointAngle());
            var pitch = _rotationPitch;
            float pitchTarget = 0;
            var currentTarget = _rifleTarget;
            var weaponType = PlayerUnit.CurrentWeapon.WeaponType;
            // A dead held target on a weapon with SwitchToNearestTarget asks the manager for the
            // target nearest to it. Otherwise the search uses the accumulated drag angle and any
            // swipe.
            var switchToNearestTarget = currentTarget != null && !currentTarget.IsAlive && weaponType.SwitchToNearestTarget;
            var targetResult = switchToNearestTarget ? _targetManager.GetNearestTarget(currentTarget) : GetTargetPosition(_targetAngle, weaponType, _input.Swipe);

            // UnlockTarget must run while _rifleTarget is still set, because it sends its message
            // only when a target exists.
            if (NeedToResetCurrentTarget(targetResult.Target))
            {
                UnlockTarget();
                var unit = _rifleTarget as Unit;
                if (unit != null && unit.HighlightController.IsHighlighted)
                {
                    unit.HighlightController.RemoveHighlight();
                }
                _rifleTargetPositions.Clear();
                _updateHighlight = false;
                _rifleTarget = null;
                _targetAngle = 0;
            }

            // A target may be locked after a drag with movement, when AutoAimingThroughtDeath is
            // set, or after the previous target died. The fraction's _autoAiming must also be on.
            var changeTarget = _nonZeroDelta && _isDragging;
            changeTarget |= _storage.WeaponSettings.AutoAimingThroughtDeath;
            changeTarget |= _forceChangeTarget;
            if (targetResult.Target != null && _rifleTarget == null && changeTarget && _autoAiming)
            {
                // LockTarget runs before _rifleTarget is assigned, because it sends message 1098
                // only while no target is held.
                LockTarget();

                _rifleTarget = targetResult.Target;
                _angleOffset = targetResult.AngleOffset;
                _forceChangeTarget = false;

                _targetAngle = 0;

                var targetPosition = _rifleTarget.GetTarget().position;

                // Fills the lag queue so the laser trails the target. A lag of 0.1 seconds at
                // 0.016-second frames gives 6 copies; a lag shorter than one frame gives none, and
                // the laser tracks the current position.
                var lagFrames = Mathf.FloorToInt(_battleSettings.AssaultRifleSettings.TargetLaserLag / GameTime.DeltaTime);

                var positionsList = Enumerable.Repeat(targetPosition, lagFrames).ToList();

                _rifleTargetPositions = new Queue<Vector3>(positionsList);

                _rifleTargetLabel.GetComponent<Animator>().SetTrigger("TargetUpdated");

                var offset = PlayerUnit.GetFireBonePosition() - PlayerUnit.RotationRoot.position;

                // Restarts the sway range at the current fire-bone height, so
                // HighlightCurrentRiffleTarget measures sway for the new target only.
                _maxRifleHeight = _minRifleHeight = offset.y;
            }

            if (_rifleTarget != null)
            {
                if (targetResult.Target == _rifleTarget)
                {
                    _angleOffset = targetResult.AngleOffset;
                }
                _targetAngle += delta.x;
                // Keeps _rotationYaw plus _targetAngle inside the half range. With a range of 80
                // and a yaw of 30, the angle stays in [-70, 10].
                _targetAngle = Mathf.Clamp(_targetAngle, -_horizontalRange * 0.5f - _rotationYaw, _horizontalRange * 0.5f - _rotationYaw);
            }

            var fireBonePosition = PlayerUnit.GetFireBonePosition();

            // With no result and no held target, pitchTarget stays 0 and the ray eases back to
            // level.
            if (targetResult.Status != TargetManager.Result.NO_TARGET)
            {
                var rotation = Quaternion.LookRotation(targetResult.Position - fireBonePosition);
                pitchTarget = rotation.eulerAngles.x;

                _sensitivityMultiplier = CalculateSensitivityMultiplier(PlayerUnit, targetResult.Position);
            }
            else if (_rifleTarget != null)
            {
                var rotation = Quaternion.LookRotation(_rifleTarget.GetTarget().position - fireBonePosition);
                pitchTarget = rotation.eulerAngles.x;
            }

            // Consumable aiming snaps pitch straight to the target pitch. Otherwise pitch moves at
            // most _verticalVelocity times the frame time, taking the short way around 0 and 360.
            if (!PlayerUnit.IsConsumableAiming)
            {
                pitchTarget = Mathf.MoveTowardsAngle(pitch, pitchTarget, _verticalVelocity * GameTime.DeltaTime);
            }
            _rotationPitch = pitchTarget;

            var playerRayRotation = Quaternion.Euler(pitchTarget, yaw, 0);

            var forward = playerRayRotation * Vector3.forward;

            // During a special effect only part of the vertical change is kept. A factor of 0.5,
            // an old y of 0.1 and a new y of 0.3 give 0.2.
            if (PlayerUnit.IsSpecialEffectActive)
            {
                forward = forward.ChangeY(PlayerUnit.TargetRay.direction.y + (forward.y - PlayerUnit.TargetRay.direction.y) * _storage.PsiSettings.VerticalVelocity);
            }

            // Turns the ray horizontally toward the held target, limited to weapon Fov minus
            // visual scatter. A 12 degree gap with Fov 10 and scatter 3 turns only 7 degrees, and
            // a negative limit becomes 0.
            if (targetResult.Status == TargetManager.Result.HAS_TARGET && _rifleTarget == targetResult.Target)
            {
                var vectorToTarget = targetResult.Position - fireBonePosition;
                var angle = Vector3.SignedAngle(forward.ChangeY(0), vectorToTarget.ChangeY(0), Vector3.up);
                var maxAngle = Math.Max(0, PlayerUnit.CurrentWeapon.Fov - PlayerUnit.CurrentWeapon.GetVisualScatter());
                angle = Mathf.Sign(angle) * Mathf.Clamp(Mathf.Abs(angle), 0, maxAngle);

                forward = Quaternion.Euler(0, angle, 0) * forward;
            }

            // Captures the ray from before this frame's rebuild. Smooth rotation measures its step
            // from this ray.
            var ray = PlayerUnit.TargetRay;

            SetPlayerTargetRay(fireBonePosition, forward, playerRayRotation);

            if (_rifleTarget != null)
            {
                Vector3 currentTargetPosition = _rifleTarget.GetTarget().position;

                // Smooth rotation starts when a target is newly held, or when the previous one was
                // reset for being dead or immortal.
                if (!_hasTargetInPrevFrame || _prevTargetIsDeadOrImmortal)
                {
                    if (!SmoothRotationActivated)
                    {
                        SmoothRotationActivated = true;
                    }
                }

                if (SmoothRotationActivated)
                {
                    // Moves the aim point by the arc that RotationSpeedLimit allows this frame. At
                    // 180 degrees per second and 0.02-second frames that is 3.6 degrees, or about
                    // 0.63 units at distance 10.
                    var angularSpeed = _storage.FightSettings.RotationSpeedLimit * GameTime.DeltaTime;

                    var distance = Vector3.Distance(ray.origin, currentTargetPosition);
                    var targetPointPosition = ray.origin + ray.direction * distance;

                    var angularSpeedInRadians = angularSpeed * Mathf.Deg2Rad;
                    float tanToDegrees = distance * Mathf.Tan(angularSpeedInRadians);
                    var angularDistance = Mathf.Min(tanToDegrees, Vector3.Distance(targetPointPosition, currentTargetPosition));
                    var movedTo = Vector3.MoveTowards(targetPointPosition, currentTargetPosition, angularDistance);
                    var currentAngle = Vector3.Angle(ray.direction, currentTargetPosition - ray.origin);

                    AimAtTarget(movedTo);

                    // Ends smoothing once the remaining angle is smaller than one frame's step.
                    if (currentAngle < angularSpeed)
                    {
                        SmoothRotationActivated = false;
                    }
                }
                else
                {
                    // Without smoothing, the ray locks onto the target, replacing the ray
                    // SetPlayerTargetRay built above in this frame.
                    AimAtTarget(currentTargetPosition);
                }
            }

            // Must follow the mode logic so the label and laser reflect this frame's target.
            // _hasTargetInPrevFrame is then recorded for the next smoothing check.
            HighlightCurrentRiffleTarget();
            _hasTargetInPrevFrame = _rifleTarget != null;
        }

        private void LockTarget()
        {
            if (_rifleTarget == null)
            {
                CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", 1098, LockTargetData.Create());
            }
        }

        /// <summary>
        /// Sends message 1099 only when a target is held. Callers clear _rifleTarget afterwards.
        /// </summary>
        private void UnlockTarget()
        {
            if (_rifleTarget != null)
            {
                CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", 1099, UnlockTargetData.Create());
            }
        }

        /// <summary>
        /// Packs the range settings, the held target and the swipe into a TargetPositionInfo for
        /// TargetManager. A null weapon type disables both swipe-related options.
        /// </summary>
        private TargetManager.TargetResult GetTargetPosition(float angleOffset = 0, WeaponTypes weaponType = null, InputInfo.SwipeE swipe = InputInfo.SwipeE.None)
        {
            var targetPositionInfo = new TargetPositionInfo
            {
                AngleOffset = angleOffset,
                DownRange = _downRange,
                UpRange = _upRange,
                GizmosTargets = _gizmosTargets,
                MaxAngle = _battleSettings.AssaultRifleSettings.TargetCaptureAngle,
                Camera = _gameCamera,
                Swipe = swipe,
                CurrentTarget = _rifleTarget,
                KeepSameDistance = weaponType != null && weaponType.KeepSameDistanceBetweenTargets,
                ChangeTargetBySwipe = weaponType != null && weaponType.ChangeTargetBySwipe
            };
            return _targetManager.GetTargetPosition(targetPositionInfo);
        }

        /// <summary>
        /// Decides whether to drop the held target. It resets _prevTargetIsDeadOrImmortal first, so
        /// the flag describes this frame only.
        /// </summary>
        private bool NeedToResetCurrentTarget(IAimingTarget nearestRifleTarget)
        {
            _prevTargetIsDeadOrImmortal = false;

            if (_rifleTarget != null)
            {
                if (!_rifleTarget.IsAlive)
                {
                    _forceChangeTarget = true;
                    _prevTargetIsDeadOrImmortal = true;
                    return true;
                }

                if (_rifleTarget.IsImmortal)
                {
                    _prevTargetIsDeadOrImmortal = true;
                    var unit = _rifleTarget as Unit;
                    if (unit == null)
                    {
                        return true;
                    }

                    if (unit.State.DisableAutoAimWithImmortal.Value)
                    {
                        return true;
                    }
                }

                if (_rifleTarget.IsDetonating)
                {
                    return true;
                }
            }

            // While the rifle reloads, a drag never breaks the lock. Dead, immortal and detonating
            // targets above are still dropped.
            if (WeaponFireButton.IsRifleReloading())
            {
                return false;
            }

            // The drag total is passed through GetInch before the comparison. The break also needs
            // an active drag and a different nearest candidate.
            var roundDistance = GetInch(_totalDragDistance);
            var dragDistanceGreaterThanStoped = roundDistance > _battleSettings.AssaultRifleSettings.BreakTargetDistance;
            return nearestRifleTarget != null && nearestRifleTarget != _rifleTarget && _isDragging && dragDistanceGreaterThanStoped;
        }

        /// <summary>
        /// Shows the label and laser for the held target, draws the laser to a lagged and
        /// sway-adjusted point, binds the label to the live position, and adds the highlight once.
        /// </summary>
        private void HighlightCurrentRiffleTarget()
        {
            var visible = _rifleTarget != null;
            _rifleTargetLabel.SetVisible(visible);

            // The laser is hidden during a full reload, after death, during any reload, in cut
            // scenes and while smooth rotation is still turning.
            _aimingLaser.gameObject.SetActive(visible && !_isFullReloading && PlayerUnit.IsAlive && !PlayerUnit.IsReloading() && !_cutScene && !SmoothRotationActivated);

            if (!visible) return;

            // Enqueuing before dequeuing keeps the queue length fixed at the lag set on lock, and
            // makes an empty queue return the current position.
            _rifleTargetPositions.Enqueue(_rifleTarget.GetTarget().position);

            var targetPosition = _rifleTargetPositions.Dequeue();

            var offset = PlayerUnit.GetFireBonePosition() - PlayerUnit.RotationRoot.position;

            // Widens the observed range of fire-bone heights for this target.
            _maxRifleHeight = _maxRifleHeight > offset.y ? _maxRifleHeight : offset.y;
            _minRifleHeight = _minRifleHeight < offset.y ? _minRifleHeight : offset.y;

            var currentHeight = _minRifleHeight + (_maxRifleHeight - _minRifleHeight) / 2f;

            // Shifts the laser end opposite the bone's swing. With min 1.2 and max 1.4 the
            // midpoint is 1.3, so a current 1.35 with amplitude 2 lowers the end by 0.1.
            var heightDelta = offset.y - currentHeight;

            var heightAmplitude = _battleSettings.AssaultRifleSettings.TargetLaserAmplitude;

            _aimingLaser.Init(PlayerUnit.CurrentWeapon.GetFireBone(0), targetPosition.ChangeY(targetPosition.y - heightDelta * heightAmplitude));

            var rectTransform = (RectTransform)_rifleTargetLabel.transform;

            var uiCamera = GetUICamera();
            if (uiCamera != null)
            {
                // The label follows the target's live position, not the lagged laser point.
                rectTransform.BindToPoint(_rifleTarget.GetTarget().position, UiCamera.GetUiCamera(), _gameCamera);
            }

            var unit = _rifleTarget as Unit;

            // The highlight is added only once per target, and its start time drives the power
            // curve in Update.
            if (unit != null && !unit.HighlightController.IsHighlighted)
            {
                unit.HighlightController.AddHighlight(unit.HighlightController.AimingHighlightSettings);
                _updateHighlight = true;
                _updateHighlightStartTime = GameTime.Time;
            }
        }

        /// <summary>
        /// Sniper mode. It caps the drag speed, applies last frame's magnet offset to follow a
        /// moving target, adds the drag to yaw and pitch, rebuilds the ray from the zoom-time fire
        /// bone, and then measures a new magnet offset.
        /// </summary>
        public void UpdateForSniperRifle(Vector2 delta)
        {
            UI.ConsoleManager.AddDragVelocity(delta.magnitude);
            // Caps only the magnitude. With a cap of 5, a delta of (6, 8) becomes (3, 4).
            if (delta.magnitude > _storage.FightSettings.MaxSniperDragVelocity)
            {
                delta = delta.normalized * _storage.FightSettings.MaxSniperDragVelocity;
            }
            // Called every frame, which advances the target-switch timer.
            var nearestTarget = GetNearestSniperTarget();
            if (_isSniperAiming)
            {
                // With no target, a dead target or an empty magazine, the magnet is switched off
                // by clearing the offset and the previous target.
                if (nearestTarget == null || !nearestTarget.Unit.IsAlive || _currentAmmoCount == 0)
                {
                    _prevTarget = null;
                    _targetOffset = Vector3.zero;
                }
                else if (_prevTarget != nearestTarget)
                {
                    // A new target restarts the magnet from its current position, so no offset
                    // applies until it has been tracked for a frame.
                    _targetOffset = Vector3.zero;
                    _prevTargetPosition = nearestTarget.transform.position;
                }
                else if (_prevTarget == nearestTarget && !Mathf.Approximately(_targetOffset.magnitude, 0))
                {
                    // Projects the current ray to the target's distance and shifts that point by
                    // the offset. AimAtTarget then bakes the shift into yaw and pitch, and the
                    // drag below is added on top.
                    var currentRay = PlayerUnit.TargetRay;
                    var distance = Vector3.Distance(currentRay.origin, nearestTarget.transform.position);
                    var point = currentRay.origin + currentRay.direction * distance;

                    var aimPoint = point + _targetOffset;

                    AimAtTarget(aimPoint);
                    
                    var targetDistance = Vector3.Distance(nearestTarget.Unit.transform.position, PlayerUnit.transform.position);
                    // The FOV follows the target distance, and the current FOV is passed to the
                    // settings along with it.
                    _gameCamera.fieldOfView = GetSniperFov(targetDistance);
                }
            }

            _rotationYaw = Mathf.Clamp(NormalizeRotation(_rotationYaw + delta.x), -_horizontalRange * 0.5f, _horizontalRange * 0.5f);

            if (_isSniperAiming)
            {
                // Dragging upward has a positive y, which lowers pitch. The result stays within
                // [-_sniperDownRange, _sniperUpRange].
                _rotationPitch = Mathf.Clamp(NormalizeRotation(_rotationPitch - delta.y), -_sniperDownRange, _sniperUpRange);
            }

            var globalYawRotation = GetCurrentPointAngle();

            var yaw = NormalizeRotation(_rotationYaw + globalYawRotation);
            var pitch = _rotationPitch;

            var playerRayRotation = Quaternion.Euler(pitch, yaw, 0);

            var forward = playerRayRotation * Vector3.forward;

            if (PlayerUnit.IsSpecialEffectActive)
            {
                forward = forward.ChangeY(PlayerUnit.TargetRay.direction.y + (forward.y - PlayerUnit.TargetRay.direction.y) * _storage.PsiSettings.VerticalVelocity);
            }
            // Uses the fire-bone position stored at zoom-in as the origin.
            var ray = SetPlayerTargetRay(_sniperFireBonePosition, forward, playerRayRotation);

            if (!_isSniperAiming) return;

            // The offset is target movement since last frame, scaled by a sensitivity that depends
            // on how far the ray passes from the target and on the target's AimSettingsScale.
            if (nearestTarget != null && _prevTarget == nearestTarget)
            {
                var distance = Vector3.Distance(ray.origin, nearestTarget.transform.position);
                var point = ray.origin + ray.direction * distance;

                var diff = point - nearestTarget.transform.position;

                var pixelSensitivity = _sniperSettings.GetSensitivity(diff.magnitude, nearestTarget.AimSettingsScale);

                _targetOffset = (nearestTarget.transform.position - _prevTargetPosition) * pixelSensitivity;
                _prevTargetPosition = nearestTarget.transform.position;
            }

            // Remembered so the next frame can tell whether the magnet may act on the same target.
            _prevTarget = nearestTarget;

        }

        /// <summary>
        /// Psi mode shares the common yaw and pitch handling but never locks a target. The
        /// horizontal pull toward a found target applies only to a psi ray.
        /// </summary>
        public void UpdateForPsiPower(Vector2 delta, bool isPsiRay)
        {
            _rotationYaw = Mathf.Clamp(NormalizeRotation(_rotationYaw + delta.x), -_horizontalRange * 0.5f, _horizontalRange * 0.5f);

            var pitch = _rotationPitch;

            var globalYawRotation = GetCurrentPointAngle();

            var yaw = NormalizeRotation(_rotationYaw + globalYawRotation);

            float pitchTarget = 0;
            var fireBonePosition = PlayerUnit.GetFireBonePosition();

            var targetResult = GetTargetPosition();
            if (targetResult.Status != TargetManager.Result.NO_TARGET)
            {
                var rotation = Quaternion.LookRotation(targetResult.Position - fireBonePosition);
                pitchTarget = rotation.eulerAngles.x;

                _sensitivityMultiplier = CalculateSensitivityMultiplier(PlayerUnit, targetResult.Position);
            }

            if (!PlayerUnit.IsConsumableAiming)
            {
                pitchTarget = Mathf.MoveTowardsAngle(pitch, pitchTarget, _verticalVelocity * GameTime.DeltaTime);
            }
            _rotationPitch = pitchTarget;

            var playerRayRotation = Quaternion.Euler(pitchTarget, yaw, 0);
            var forward = playerRayRotation * Vector3.forward;

            // Same Fov-minus-scatter limit as the common mode. Psi cone aiming keeps the unbent
            // direction.
            if (isPsiRay && targetResult.Status == TargetManager.Result.HAS_TARGET)
            {
                var vectorToTarget = targetResult.Position - fireBonePosition;
                var angle = Vector3.SignedAngle(forward.ChangeY(0), vectorToTarget.ChangeY(0), Vector3.up);
                var maxAngle = Math.Max(0, PlayerUnit.CurrentWeapon.Fov - PlayerUnit.CurrentWeapon.GetVisualScatter());
                angle = Mathf.Sign(angle) * Mathf.Clamp(Mathf.Abs(angle), 0, maxAngle);

                forward = Quaternion.Euler(0, angle, 0) * forward;
            }

            SetPlayerTargetRay(fireBonePosition, forward, playerRayRotation);
        }

        /// <summary>
        /// Publishes a ray in a fixed order: network message, stream event, unit ray, then body
        /// rotation. It returns the ray so sniper mode can measure the magnet against it.
        /// </summary>
        private Ray SetPlayerTargetRay(Vector3 origin, Vector3 forward, Quaternion rotation)
        {
            var ray = new Ray(origin, forward);
            SendTargetRay(ray, rotation);
            CommandsStreams.Main.OnNext(EVENT_TARGET_RAY_CHANGED, ray);

            PlayerUnit.TargetRay = ray;

            PlayerUnit.SetRotation(rotation);

            return ray;
        }

        /// <summary>
        /// Passes the current camera FOV as well as the distance.
        /// </summary>
        private float GetSniperFov(float distance)
        {
            return _sniperForSettings.GetFov(distance, _gameCamera.fieldOfView);
        }

        private float GetSniperTargetFov(float distance)
        {
            return _sniperForSettings.GetTargetFov(distance);
        }

        /// <summary>
        /// Blends from 1 at MinSensitivityDistance to the weapon's SensitivityMultiplier at
        /// MaxSensitivityDistance. With 5 and 25, a distance of 15 gives alpha 0.5, and a
        /// multiplier of 0.5 yields 0.75.
        /// </summary>
        private static float CalculateSensitivityMultiplier(Unit playerUnit, Vector3 targetPosition)
        {
            var storage = ServerData.Storage.GetStorage();

            var weaponType = storage.WeaponTypes.Values.ToList().Find(item => item.Type == playerUnit.CurrentWeapon.Type);

            var distance = Vector3.Distance(targetPosition, playerUnit.GetFireBonePosition());

            // Clamp01 keeps distances outside the band at the end values.
            var alpha = Mathf.Clamp01((distance - weaponType.MinSensitivityDistance) / (weaponType.MaxSensitivityDistance - weaponType.MinSensitivityDistance));

            return Mathf.Lerp(1, weaponType.SensitivityMultiplier, alpha);
        }

        /// <summary>
        /// Gathers this frame's drag from tracked touches, converts it with GetInch, updates drag
        /// totals, and detects a single swipe event per threshold crossing.
        /// </summary>
        private void UpdateInputInfo()
        {
            _input.Delta = Vector3.zero;

            // A server lock leaves the delta at zero, and the swipe and drag state keep their
            // previous values.
            if (_locked) return;

            foreach (var touch in Input.touches)
            {
                if (touch.phase == TouchPhase.Began)
                {
                    // Only touches that begin right of 40% of the width are tracked. On a
                    // 1920-pixel screen that means x greater than 768.
                    if (touch.position.x > Screen.width * 0.4f)
                    {
                        _touchIds.Add(touch.fingerId);
                        _isDragging = true;
                    }
                }

                // A tracked finger adds movement only while it stays right of the 40% line. It is
                // removed on Ended or Canceled, and dragging ends when no tracked fingers remain.
                if (!_touchIds.Contains(touch.fingerId)) continue;

                if (touch.position.x > Screen.width * 0.4f)
                {
                    _input.Delta += touch.deltaPosition;
                }

                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    _touchIds.Remove(touch.fingerId);

                    _isDragging = _touchIds.Count > 0;
                }
            }

            // The raw pixel delta is kept for swipe detection before conversion.
            _input.RawDelta = _input.Delta;

            // Each axis goes through GetInch. With 40 pixels, sensitivity 50, both multipliers at
            // 1 and 400 DPI, the result is 5, which is added to yaw as degrees.
            _input.Delta = new Vector2(GetInch(_input.Delta.x), GetInch(_input.Delta.y));

            if (PlayerUnit != null && PlayerUnit.IsSpecialEffectActive)
            {
                _input.Delta.x *= _storage.PsiSettings.RaySensitivity;
            }

            // The drag total grows with the converted delta while dragging and resets when the
            // drag ends.
            if (_isDragging)
            {
                _totalDragDistance += _input.Delta.magnitude;
            }
            else
            {
                _totalDragDistance = 0;
            }

            // While the movement stick is active and at most one touch exists, the aim delta is
            // dropped. Drag totals and swipe detection above still use it.
            if (MovementStickController.IsActivated() && Input.touches.Length <= 1)
            {
                _input.Delta = Vector2.zero;
            }

            _input.Swipe = InputInfo.SwipeE.None;
            if (_isDragging)
            {
                // A reversal of direction restarts the running raw total from zero. Frames with no
                // horizontal movement leave it unchanged.
                if (!Mathf.Approximately(_input.RawDelta.x, 0))
                {
                    var isSameDirection = Mathf.Approximately(Mathf.Sign(_input.TotalDelta.x), Mathf.Sign(_input.RawDelta.x));
                    var prevDelta = isSameDirection ? _input.TotalDelta : Vector2.zero;
                    var nextDelta = prevDelta + _input.RawDelta;

                    // Fires once, on the frame the total first reaches _swipeDistance. With a
                    // threshold of 100, totals of 80 then 110 report Right, and later frames do
                    // not repeat it.
                    if (prevDelta.x.Abs() < _swipeDistance && nextDelta.x.Abs() >= _swipeDistance)
                    {
                        _input.Swipe = nextDelta.x > 0 ? InputInfo.SwipeE.Right : InputInfo.SwipeE.Left;
                    }
                    
                    _input.TotalDelta = nextDelta;
                }
            }
            else
            {
                _input.TotalDelta = Vector2.zero;
            }
        }

        /// <summary>
        /// Converts pixels using DPI, the weapon or default sensitivity and the distance
        /// multiplier. The player preference enters through GetSensitivity.
        /// </summary>
        private float GetInch(float px)
        {
            var dpi = QualitySettingsController.GetGameDPI();

            return _sensitivityMultiplier * GetSensitivity() * px / dpi;
        }

        /// <summary>
        /// Returns the weapon's positive Sensitivity, or _sensitivity otherwise, times the player
        /// multiplier. With no unit or weapon, the player multiplier is not applied.
        /// </summary>
        private float GetSensitivity()
        {
            var result = _sensitivity;

            if (PlayerUnit == null || PlayerUnit.CurrentWeapon == null)
            {
                return result;
            }

            // A weapon sensitivity of 40 and a player multiplier of 1.2 give 48, and the
            // serialized default is ignored.
            if (PlayerUnit.CurrentWeapon.Sensitivity > 0)
            {
                result = PlayerUnit.CurrentWeapon.Sensitivity;
            }

            result *= _playerSensitivityMultiplier;

            return result;
        }
    }
}
