/*
 * Drives the top-down camera rig each LateUpdate. While an intro controller is active, it owns the
 * camera. Otherwise this transform is moved to the player's anchor. Its local z distance and yaw
 * are then derived from _amount and adjusted by stun, shake and weapon recoil. The camera copies
 * the child holder's pose only in the Intro HUD state. Command stream events switch sniper zoom
 * and fog, record the HUD state, stop the rig on exit or game over, and answer other code's
 * requests for the camera or holder through callbacks.
 */
using System;
using Assets.Scripts.Common;
using GamePlay.Aiming;
using GamePlay.Cameras;
using Network;
using ServerData;
using Tools;
using UI.Screens.Common;
using UnityEngine;
using Yarx;

namespace GamePlay
{
    public class TopDownCameraManager : MonoBehaviour
    {
        /// <summary>
        /// Other code sends these event names; the camera events carry a callback that receives the
        /// result.
        /// </summary>
        public const string EVENT_GET_CAMERA = "TopDownCameraManager.EventGetCamera";
        public const string EVENT_GET_CAMERA_HOLDER = "TopDownCameraManager.EventGetCameraHolder";
        public const string EVENT_UPDATE_AMOUNT = "TopDownCameraManager.UpdateAmount";

        /// <summary>
        /// Extra distance added to the base distance when _amount is at either extreme.
        /// </summary>
        [SerializeField]
        private float _distance = 10.0f;

        [SerializeField]
        private Transform _cameraHolder;

        /// <summary>
        /// Yaw in degrees when _amount is 0. _rightBound is the yaw when it is 1.
        /// </summary>
        [SerializeField]
        private float _leftBound = -10.0f;

        [SerializeField]
        private float _rightBound = 10.0f;

        private CompositeDisposable _subscriptions;

        private Camera _camera;
        private Unit _playerUnit;
        private CameraShakingController _shakingController;
        private StunCameraController _stunCameraController;
        private ICameraController _introCameraController;

        private bool _isSniperAiming;
        private bool _isActive;

        /// <summary>
        /// At 0.5 the yaw sits midway between the bounds and no extra distance is added.
        /// </summary>
        private float _amount = 0.5f;

        private float _defaultFov;
        private float _defaultDistance;
        private HudStateData.HudState _hudState;

        private PlayerAimingManager _playerAimingManager;
        private PlayerMovementManager _playerMovementManager;

        public float LeftBound { get { return _leftBound; } }
        public float RightBound { get { return _rightBound; } }

        public Transform CameraHolder { get { return _cameraHolder; } }

        public float Distance { get { return _distance; } }

        private void Awake()
        {
            // The subscriptions live from Awake until OnDestroy. Handlers keep running even after
            // game over sets enabled to false.
            _subscriptions = new CompositeDisposable
                                 {
                                     CommandsStreams.Main.Subscribe<StartGameData>("Connector.startGame", OnStartGame),
                                     CommandsStreams.Main.Subscribe<GameOverData>("Connector.gameOver", OnGameOver),

                                     CommandsStreams.Main.Subscribe<CameraZoomTargetData>("lastBotData.lastBot", OnCameraZoomTarget),
                                     CommandsStreams.Main.Subscribe<float, WeaponKinds>("PlayerController.ZoomIn", OnZoomIn),
                                     CommandsStreams.Main.Subscribe("PlayerController.ZoomOut", OnZoomOut),

                                     CommandsStreams.Main.Subscribe<HudStateData>("Connector.hudStateChanged", OnHudStateChanged),

                                     CommandsStreams.Main.Subscribe("Connector.exit", OnExitBattle),

                                     CommandsStreams.Main.Subscribe<ShootData>("Connector.shoot", OnShoot),

                                     CommandsStreams.Main.Subscribe<Action<Camera>>(EVENT_GET_CAMERA, OnGetCamera),
                                     CommandsStreams.Main.Subscribe<Action<Transform>>(EVENT_GET_CAMERA_HOLDER, OnGetCameraHolder),
                                     CommandsStreams.Main.Subscribe<bool>("ScreenManager.EventHudStateChanged", OnEventHudStateChanged),
                                     CommandsStreams.Main.Subscribe<float>(EVENT_UPDATE_AMOUNT, OnUpdateAmount),
                                 };
        }

        /// <summary>
        /// This only ever enables aiming, which Start disabled; the component is never switched off
        /// again from here.
        /// </summary>
        private void OnEventHudStateChanged(bool hudVisible)
        {
            if (hudVisible)
            {
                _playerAimingManager.enabled = true;
            }
        }

        private void OnUpdateAmount(float amount)
        {
            _amount = amount;
        }

        private void OnGetCameraHolder(Action<Transform> returnResult)
        {
            returnResult.SafeInvoke(CameraHolder);
        }

        /// <summary>
        /// Aiming starts disabled until the HUD reports that it is visible.
        /// </summary>
        public void Start()
        {
            _isActive = true;
            _playerAimingManager = gameObject.GetComponentAlways<PlayerAimingManager>();
            _playerAimingManager.enabled = false;

            _shakingController = gameObject.GetComponentAlways<CameraShakingController>();
            _stunCameraController = gameObject.GetComponentAlways<StunCameraController>();

            _defaultDistance = transform.localPosition.z;

            // This field of view is the value restored after sniper zoom and at the end of a
            // match.
            _defaultFov = Storage.GetStorage().FightSettings.FieldOfView;
            GetCamera().fieldOfView = _defaultFov;
        }

        private void OnGetCamera(Action<Camera> callback)
        {
            callback(GetCamera());
        }

        private void OnExitBattle()
        {
            _isActive = false;
        }

        private void LateUpdate()
        {
            var camera = GetCamera();
            if (camera == null || !_isActive)
            {
                return;
            }

            // An active intro controller takes full control, and none of the anchor or distance
            // logic below runs.
            if (_introCameraController != null && _introCameraController.IsActive())
            {
                _introCameraController.UpdateCameraTransform(camera, _cameraHolder);
                return;
            }


            _playerMovementManager = PlayerMovementManager.Get();
            if (_playerMovementManager != null)
            {
                transform.localRotation = Quaternion.identity;

                // The holder's world position is saved before the rig jumps to the anchor and
                // restored afterwards, so the child holder does not jump with its parent.
                var cameraHolderPosition = _cameraHolder.position;
                transform.position = _playerMovementManager.GetAnchorPosition();
                _cameraHolder.position = cameraHolderPosition;

                // The rig's local z after the move becomes the base distance that
                // UpdateCameraHolder offsets.
                _defaultDistance = transform.localPosition.z;
            }
            UpdateCameraHolder();

            // Outside the Intro state the camera transform is left untouched here.
            if (_hudState != HudStateData.HudState.Intro)
                return;

            camera.transform.position = _cameraHolder.position;
            camera.transform.rotation = _cameraHolder.rotation;

	        // In sniper zoom the camera sits at the unit's aiming ray origin and looks along that
	        // ray.
	        if (_isSniperAiming)
	        {
		        var playerUnit = Unit.GetPlayerUnit();
		        camera.transform.position = playerUnit.TargetRay.origin;
		        camera.transform.LookAt(camera.transform.position + playerUnit.TargetRay.direction);
	        }
	        else
	        {
		        var transCameraTranform = GetCamera().transform;
		        // Clears any roll and keeps pitch and yaw.
		        transCameraTranform.rotation = Quaternion.Euler(transCameraTranform.rotation.eulerAngles.ChangeZ(0.0f));
            }
        }

        private void UpdateCameraHolder()
        {
            var unit = GetPlayerUnit();
            if (unit == null)
            {
                return;
            }

            // The factor |amount*2-1| is 0 at the midpoint and 1 at either end. For example, with
            // a base of 5, _distance 10 and amount 0.25, the factor is 0.5 and the distance is 10.
            float targetDistance = Mathf.Lerp(_defaultDistance, _defaultDistance + _distance, Mathf.Abs(_amount * 2.0f - 1.0f));
            targetDistance = _stunCameraController.Apply(targetDistance);
            // For example, with bounds of -10 and 10, amount 0.25 gives a yaw of -5 degrees.
            var targetRotation = Quaternion.Euler(0.0f, Mathf.Lerp(_leftBound, _rightBound, _amount), 0.0f);
            targetRotation = _shakingController.Apply(targetRotation);

            if (unit.CurrentWeapon != null)
            {
                WeaponDynamicProperty recoil = unit.CurrentWeapon.CameraRecoil;
                // The recoil value is advanced on each shot by OnShoot and pushes the camera back.
                targetDistance += recoil.GetAbsoluteValue();
            }

            transform.localPosition = transform.localPosition.ChangeZ(targetDistance);
            transform.localRotation = targetRotation;
        }


        public void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        /// <summary>
        /// In the editor, the first child is picked as the holder when none is assigned.
        /// </summary>
        private void OnValidate()
        {
            if (_cameraHolder == null && transform.childCount > 0)
            {
                _cameraHolder = transform.GetChild(0);
            }
        }

        /// <summary>
        /// PvP matches use their own intro controller, and all other modes use the default one.
        /// </summary>
        private void OnStartGame(StartGameData data)
        {
            var isPvpMode = data.GameMode == GameMode.PVP;
            if (isPvpMode)
            {
                _introCameraController = this.gameObject.GetComponentAlways<PvpIntroCameraController>();
            }
            else
            {
                _introCameraController = this.gameObject.GetComponentAlways<IntroCameraController>();
            }
        }

        private void OnGameOver(GameOverData data)
        {
            GetCamera().fieldOfView = _defaultFov;

            // Disabling the component stops LateUpdate, which freezes the rig where it is.
            enabled = false;
        }

        private void OnCameraZoomTarget(CameraZoomTargetData data)
        {
            GetCamera().fieldOfView = _defaultFov;

            enabled = false;
        }

        private void OnZoomIn(float fov, WeaponKinds type)
        {
            // Only sniper rifles zoom. The field of view comes from the event itself, and the fog
            // switches to first person.
            if (type != WeaponKinds.sniper_rifle)
                return;

            _isSniperAiming = true;
            GetCamera().fieldOfView = fov;
            CommandsStreams.Main.OnNext("FogController.SwitchFog", FogController.FogState.FirstPerson);
        }

        private void OnZoomOut()
        {
            // Without an active sniper zoom this does nothing, so a stray zoom-out neither resets
            // the field of view nor switches the fog.
            if (_isSniperAiming == false)
                return;

            _isSniperAiming = false;
            GetCamera().fieldOfView = _defaultFov;

            CommandsStreams.Main.OnNext("FogController.SwitchFog", FogController.FogState.TopDown);
        }

        private void OnHudStateChanged(HudStateData data)
        {
            _hudState = data.State;
        }

        private void OnShoot(ShootData data)
        {
            var playerUnit = GetPlayerUnit();
            if (playerUnit == null || playerUnit.CurrentWeapon == null)
            {
                return;
            }
            var weapon = playerUnit.CurrentWeapon;
            weapon.CameraRecoil.SetNextValue();
        }

        #region Gizmos
        private void OnDrawGizmos()
        {
            var defaultColor = Gizmos.color;
            Gizmos.color = Color.cyan;

            // Marks the holder and the rig in the scene view.
            Gizmos.DrawSphere(_cameraHolder.transform.position, 0.2f);
            Gizmos.DrawSphere(transform.position, 0.2f);

            Gizmos.color = Color.red;
            Gizmos.DrawRay(new Ray(_cameraHolder.transform.position, transform.position));

            Gizmos.color = defaultColor;
        }
        #endregion


        private Camera GetCamera()
        {
            // Unity's boolean test treats a destroyed camera as missing, so Camera.main is fetched
            // again.
            return this._camera ? this._camera : (this._camera = Camera.main);
        }

        private Unit GetPlayerUnit()
        {
            // The player unit is cached the same way and looked up again once it is destroyed.
            return this._playerUnit ? this._playerUnit : (this._playerUnit = Unit.GetPlayerUnit());
        }
    }
}
