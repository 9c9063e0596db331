/*
 * Drives the gameplay camera rig through intro, runout, combat, cut-scene and sniper phases in
 * response to command-stream events. Awake subscribes to every event and builds a
 * CameraTargetController around the brain and combat camera. On start-game, Init points the runout
 * camera at the player, or at a group of player and ally, and aims the combat and runout cameras
 * at the movement-area anchor. HUD state changes choose cut or eased blends and pick the live
 * camera, while the player's runout event switches to the combat camera just before the runout
 * ends. Sniper aiming disables the brain and pins the main camera to the aim ray.
 */
using System;
using System.Collections;
using Assets.Scripts.Common;
using Cinemachine;
using Network;
using ServerData;
using Tools;
using UI;
using UnityEngine;
using Yarx;

public class GameplayCameraManager : MonoBehaviour {
    /// <summary>
    /// Request key whose payload is a callback; OnGetCamera answers it with the cut-scene camera.
    /// </summary>
    private const string EVENT_GET_CUT_SCENE_CAMERA = "GameplayCameraManager.getCutSceneCamera";
    
    /// <summary>
    /// Used both upward and backward from the player when Init places the main camera.
    /// </summary>
    public float InitialAltitude;
    
    [Header("Cinemachine Brain")]
    public CinemachineBrain Brain;
    public float BlendDuration;

    [Header("Cinemachine Cameras")]
    public CinemachineVirtualCamera CombatCam;
    [SerializeField] private CinemachineVirtualCamera _runoutSingleCamera;
    [SerializeField] private CinemachineVirtualCamera _runoutGroupCamera;
    [SerializeField] private CinemachineVirtualCamera _cutSceneCamera;
    public CinemachineTargetGroup Group;
    
    [SerializeField] private float _runoutOffset = 0.2f;
    [SerializeField] private float _cutSceneBlendDuration = 0.5f;

    private Camera _mainCamera;
    private CompositeDisposable _subscriptions;
    private Unit _ally;
    private bool _isActive = true;
    private bool _isCutScene = false;
    /// <summary>
    /// Starts as Intro, so the first HUD change is compared against the intro phase.
    /// </summary>
    private HudStateData.HudState _lastState = HudStateData.HudState.Intro;
    private bool _locked;
    private bool _isSniperAiming = false;
    private Unit _playerUnit;
    private GamePlay.Aiming.PlayerAimingManager _playerAimingManager;
    private Camera _camera;
    private GamePlay.CameraTargetController _cameraTargetController;

    private void Awake() {
        _mainCamera = Camera.main;
        
        // Starts with hard cuts so the first camera activations snap into place instead of
        // blending.
        Brain.m_DefaultBlend.m_Time = 0;
        Brain.m_DefaultBlend.m_Style = CinemachineBlendDefinition.Style.Cut;

        _subscriptions = new CompositeDisposable
        {
            CommandsStreams.Main.Subscribe<Unit, float>("IdleState.RunoutDuration", OnRunoutDuration),
            CommandsStreams.Main.Subscribe<GameOverData>("Connector.gameOver", OnGameOver),
            CommandsStreams.Main.Subscribe<bool>("Aim.changeStateSniperAim", OnChangeSniperAim),
            CommandsStreams.Main.Subscribe<HudStateData>("Connector.hudStateChanged", OnHudStateChanged),
            CommandsStreams.Main.Subscribe<StartGameData>("Connector.startGame", OnStartGame),
            CommandsStreams.Main.Subscribe<Action<CinemachineVirtualCamera>>(EVENT_GET_CUT_SCENE_CAMERA, OnGetCamera),
            CommandsStreams.Main.Subscribe<bool, float, WeaponKinds>("PlayerController.EventSniperScopeChange", OnZoom),
            CommandsStreams.Main.Subscribe<ShootData>("Connector.shoot", OnShoot),
            CommandsStreams.Main.Subscribe<ShootData>("ShootData.ClientShoot", OnShoot),
            CommandsStreams.Main.Subscribe<bool>("ScreenManager.EventHudStateChanged", OnEventHudStateChanged)
        };

        // Owns per-unit custom cameras and the combat camera's activation; it is released in
        // OnDestroy.
        _cameraTargetController = new GamePlay.CameraTargetController(Brain, CombatCam, BlendDuration);
    }

    public void Start()
    {
        _playerAimingManager = GetComponent<GamePlay.Aiming.PlayerAimingManager>();
    }
    
    private void OnDestroy()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
        Utils.DisposeAndSetNull(ref _cameraTargetController);
    }
    
    public static CinemachineVirtualCamera GetCutSceneCamera()
    {
        CinemachineVirtualCamera result = null;
        
        // result is set only if a subscriber invokes the callback before OnNext returns; otherwise
        // null is returned.
        CommandsStreams.Main.OnNext<Action<CinemachineVirtualCamera>>(EVENT_GET_CUT_SCENE_CAMERA, camera =>
        {
            result = camera;
        });

        return result;
    }

    private void OnRunoutDuration(Unit unit, float duration) {
        // Only the local player's runout triggers the switch to combat.
        if (unit == Unit.GetPlayerUnit()) {
            StartCoroutine(Runout(duration));
        }
    }

    private void OnGameOver(GameOverData gameOverData) {
        // Cleared first, so EnableCinemachineBrain cannot turn the brain back on after game over.
        _isActive = false;
        EnableCinemachineBrain(false);
    }
    
    private void OnChangeSniperAim(bool state) {
        EnableCinemachineBrain(!state);
    }

    private void OnStartGame(StartGameData data) {
        Init();
    }
    
    private void OnGetCamera(Action<CinemachineVirtualCamera> callback)
    {
        callback.Invoke(_cutSceneCamera);
    }
    
    private void OnZoom(bool isEnabled, float fov, WeaponKinds type) {
        // In video mode, zoom events are ignored, leaving fog and the sniper camera as they are.
        if (ConsoleManager.VideoModeEnabled.CurrentValue)
            return;

        if (isEnabled)
            OnZoomIn(type);
        else
            OnZoomOut();
    }
    
    private void OnShoot(ShootData data)
    {
        var player = GetPlayerUnit();

        if (player == null || player.CurrentWeapon == null) return;

        var view = player.CurrentWeapon;

        // Both the connector shoot event and the client shoot event reach here, and each advances
        // the weapon's camera recoil once.
        view.CameraRecoil.SetNextValue();
    }

    private void OnEventHudStateChanged(bool hudVisible)
    {
        if (hudVisible)
        {
            // Showing the HUD re-enables aiming; hiding it leaves the aiming manager unchanged.
            _playerAimingManager.enabled = true;
        }
    }

    private Unit GetPlayerUnit()
    {
        // Uses Unity's bool conversion, so a destroyed player unit is looked up again.
        return _playerUnit ? _playerUnit : (_playerUnit = Unit.GetPlayerUnit());
    }

    private void OnZoomIn(WeaponKinds type) {
        if (type != WeaponKinds.sniper_rifle) {
            return;
        }

        _isSniperAiming = true;
        
        CommandsStreams.Main.OnNext("FogController.SwitchFog", FogController.FogState.FirstPerson);
    }

    private void OnZoomOut() {
        // Zooming out without a sniper zoom-in does nothing, so other weapons never switch the fog
        // back.
        if (!_isSniperAiming) {
            return;
        }

        _isSniperAiming = false;
        
        CommandsStreams.Main.OnNext("FogController.SwitchFog", FogController.FogState.TopDown);
    }

    private void OnHudStateChanged(HudStateData data) {
        // Any transition into or out of a cut scene cuts instantly; every other transition blends
        // over BlendDuration.
        if (_lastState == HudStateData.HudState.CutScene || data.State == HudStateData.HudState.CutScene) {
            SetCutStyle();
        } else {
            SetEaseInOutStyle();
        }

        _lastState = data.State;

        _cutSceneCamera.gameObject.SetActive(data.State == HudStateData.HudState.CutScene);
        // GetRunoutCamera depends on _ally, which Init fills; before Init the single runout camera
        // is chosen.
        GetRunoutCamera().gameObject.SetActive(data.State == HudStateData.HudState.Intro);
        // The combat or top custom camera is live only in Game state; every other state
        // deactivates them all.
        _cameraTargetController.EnableCombatCamera(data.State == HudStateData.HudState.Game);
    }

    private void EnableCinemachineBrain(bool state) {
        // Example: after game over _isActive is false, so leaving sniper aim (state false, brain
        // requested on) still keeps the brain off.
        Brain.enabled = _isActive && state;
    }

    private void Init() {
        var playerUnit = Unit.GetPlayerUnit();
        // GetAlly must run before GetRunoutCamera, so the group camera is chosen when an ally
        // exists.
        var ally = GetAlly(playerUnit);
        var currentUnit = playerUnit;

        var movementManager = GamePlay.PlayerMovementManager.Get((Groups)playerUnit.GroupId);

        var middleOfMoveArea = movementManager.GetAnchor();


        if (ally != null) {
            // The group must already hold two target entries: slot 0 for the player and slot 1 for
            // the ally.
            Group.m_Targets[0].target = currentUnit.transform;
            Group.m_Targets[1].target = ally.transform;
        }

        CinemachineVirtualCamera runoutCamera = GetRunoutCamera();

        _cameraTargetController.SetFollowObject(currentUnit.Chest);

        runoutCamera.Follow = ally == null ? currentUnit.transform : Group.transform;

        CombatCam.LookAt = runoutCamera.LookAt = middleOfMoveArea;

        // Example: InitialAltitude 10 places the camera 10 units above and 10 units behind the
        // player, with the player's rotation.
        _mainCamera.transform.position = playerUnit.TransformPosition +
                                        playerUnit.transform.up *
                                        InitialAltitude -
                                        playerUnit.transform.forward *
                                        InitialAltitude;
        _mainCamera.transform.rotation = playerUnit.TransformRotation;

        runoutCamera.gameObject.SetActive(true);
    }

    private IEnumerator Runout(float duration) {
        // Example: a duration of 2 with an offset of 0.2 switches to combat after 1.8, so the
        // blend overlaps the end of the runout.
        yield return new WaitForSeconds(duration - _runoutOffset);
        EnableCombatCamera();
    }

    private void EnableCombatCamera() {
        // The eased blend is set before activation, so leaving the runout blends instead of using
        // the initial cut.
        SetEaseInOutStyle();
        GetRunoutCamera().gameObject.SetActive(false);
        _cameraTargetController.EnableCombatCamera(true);
    }

    private void SetEaseInOutStyle() {
        Brain.m_DefaultBlend.m_Style = CinemachineBlendDefinition.Style.EaseInOut;
        Brain.m_DefaultBlend.m_Time = BlendDuration;
    }

    private void SetCutStyle() {
        Brain.m_DefaultBlend.m_Style = CinemachineBlendDefinition.Style.Cut;
        Brain.m_DefaultBlend.m_Time = 0;
    }

    private CinemachineVirtualCamera GetRunoutCamera() {
        return _ally == null ? _runoutSingleCamera : _runoutGroupCamera;
    }

    private Unit GetAlly(Unit playerUnit) {
        if (_ally == null) {
            _ally = Unit.GetAllyUnit();
            if (_ally == null) {
                // Falls back to any other unit in the player's group when no ally unit is
                // returned.
                _ally = Unit.GetUnit(unit => unit.GroupId == playerUnit.GroupId && unit != playerUnit);
            }
        }

        return _ally;
    }
    
    private void LateUpdate() {
        var camera = GetCamera();
        // While sniper aiming, the main camera is moved onto the player's aim ray each frame;
        // running in LateUpdate keeps this pose after other updates.
        if (camera != null && _isActive && _isSniperAiming) {
            var player = Unit.GetPlayerUnit();
            camera.transform.position = player.TargetRay.origin;
            camera.transform.LookAt(camera.transform.position + player.TargetRay.direction);
        }
    }

    private Camera GetCamera()
    {
        // Caches Camera.main; Unity's null check makes a destroyed camera get looked up again.
        return _camera == null ? (_camera = Camera.main) : _camera;
    }
}
