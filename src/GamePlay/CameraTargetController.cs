/*
 * Lets units switch the battle view to their own virtual camera through the command stream. On
 * Awake, each CameraTarget asks the controller to instantiate an inactive copy of its camera
 * prefab next to the combat camera. Later, a change-target command whose unit id matches the
 * target's parent Unit makes that target publish an apply request. CameraTargetController keeps
 * applied targets in order: applying a target looks at it, and withdrawing one falls back to the
 * last remaining target or to the combat camera. Each switch sets the brain's default blend,
 * activates at most one managed virtual camera and moves the incoming camera onto the outgoing
 * camera's pose.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Cinemachine;
using Network;
using Yarx;

namespace GamePlay
{
    using UnityEngine;
    
    public class CameraTarget : MonoBehaviour
    {
        /// <summary>
        /// Payload is CameraTargetData; only the target whose parent Unit id equals data.UnitId
        /// reacts, taking data.State as its new state.
        /// </summary>
        public const string EVENT_CHANGE_TARGET = "CameraTarget.eventChangeTarget";

        [SerializeField] private CinemachineVirtualCamera _virtualCameraPrefab;
        [SerializeField] private CinemachineBlendDefinition.Style _blendStyle;
        [SerializeField] private float _blendDuration;
        
        private CompositeDisposable _subscriptions;
        /// <summary>
        /// Last state sent to the controller; OnDeath checks it so a dying unit withdraws only a
        /// target it had applied.
        /// </summary>
        private bool _isEnable;
        private Unit _unit;

        public CinemachineBlendDefinition.Style BlendStyle => _blendStyle;

        public float BlendDuration => _blendDuration;

        private void Awake()
        {
            // The key equals CameraTargetController.EVENT_CREATE_CAMERA. The controller ignores a
            // null prefab, so applying such a target keeps the combat camera live while still
            // using this target's blend settings.
            CommandsStreams.Main.OnNext("CameraTargetController.eventCreateCamera", this, _virtualCameraPrefab);
        }

        public void OnDeath()
        {
            if (_isEnable)
            {
                SetState(false);
            }
        }
        
        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<CameraTargetData>(EVENT_CHANGE_TARGET, OnChangeTarget)
            };
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
        
        private void OnChangeTarget(CameraTargetData data)
        {
            var unit = GetUnit();

            if (unit != null && unit.Id == data.UnitId)
            {
                SetState(data.State);
            }
        }
        
        private Unit GetUnit()
        {
            // Caches the Unit found on this object or its parents; while the cache is null the
            // lookup is repeated.
            return _unit != null ? _unit : (_unit = GetComponentInParent<Unit>());
        }
        
        private void SetState(bool isEnable)
        {
            _isEnable = isEnable;
            // Sends this component as the key, so the controller can find the camera it created
            // for this target.
            CommandsStreams.Main.OnNext(CameraTargetController.EVENT_APPLY_TARGET, this, isEnable);
        }
    }

    public class CameraTargetController : System.IDisposable
    {
        public const string EVENT_APPLY_TARGET = "CameraTargetController.eventApplyTarget";
        public const string EVENT_CREATE_CAMERA = "CameraTargetController.eventCreateCamera";
        
        private readonly CinemachineVirtualCamera _combatCamera;
        private CompositeDisposable _subscriptions;

        /// <summary>
        /// Applied targets in application order; the last entry is the one being looked at.
        /// </summary>
        private readonly List<CameraTarget> _cameraTargets = new List<CameraTarget>();
        private readonly Dictionary<CameraTarget, CinemachineVirtualCamera> _customCameras = new Dictionary<CameraTarget, CinemachineVirtualCamera>();
        /// <summary>
        /// Mirrors the dictionary values so every created camera can be toggled and re-followed
        /// without walking the dictionary.
        /// </summary>
        private readonly List<CinemachineVirtualCamera> _customCamerasList = new List<CinemachineVirtualCamera>();
        private Transform _followObject;
        private float _blendDuration;
        private CinemachineBrain _brain;
        
        /// <summary>
        /// When false, ChangeCurrentCamera deactivates every managed camera and leaves the brain's
        /// blend settings untouched.
        /// </summary>
        private bool _isEnableCombat = true;

        public CameraTargetController(CinemachineBrain brain, CinemachineVirtualCamera combatCamera, float blendDuration)
        {
            _combatCamera = combatCamera;
            _brain = brain;
            _blendDuration = blendDuration;

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<CameraTarget, bool>(EVENT_APPLY_TARGET, OnApplyTarget),
                CommandsStreams.Main.Subscribe<CameraTarget, CinemachineVirtualCamera>(EVENT_CREATE_CAMERA, OnCreateCamera)
            };
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
        
        private void OnApplyTarget(CameraTarget cameraTarget, bool state)
        {
            if (state)
            {
                // The newly applied target takes over the view even if older targets are still in
                // the list.
                _cameraTargets.AddUnique(cameraTarget);
                SetLookAt(cameraTarget);
            }
            else
            {
                // Example: with targets [A, B], withdrawing B shows A's camera again; withdrawing
                // the only target, or one not in the list, falls back to the combat camera.
                if (_cameraTargets.Remove(cameraTarget) && _cameraTargets.Count > 0)
                {
                    SetLookAt(_cameraTargets.GetLast());
                }
                else
                {
                    ChangeCurrentCamera(null);
                }
            }
        }
        
        private void OnCreateCamera(CameraTarget cameraTarget, CinemachineVirtualCamera prefab)
        {
            if (prefab == null)
            {
                return;
            }
            
            // Created under the combat camera's parent and kept inactive until a target selects
            // it.
            var camera = Object.Instantiate(prefab, _combatCamera.transform.parent);

            // Cameras created after SetFollowObject get the current follow object here; cameras
            // created earlier are updated by SetFollowObject itself.
            if (_followObject != null)
            {
                camera.Follow = _followObject;
            }
            
            camera.gameObject.SetActive(false);
            _customCameras[cameraTarget] = camera;
            _customCamerasList.Add(camera);
        }
        
        public void SetFollowObject(Transform followObject)
        {
            _followObject = followObject;
            _combatCamera.Follow = followObject;
            foreach (var customCamera in _customCamerasList)
            {
                customCamera.Follow = followObject;
            }
        }
        
        public void EnableCombatCamera(bool state)
        {
            _isEnableCombat = state;
            // Passes false for easeInOut, so the brain keeps whatever blend the caller has already
            // configured.
            ChangeCurrentCamera(_cameraTargets.GetLast(), false);
        }
        
        private void SetLookAt(CameraTarget cameraTarget)
        {
            var camera = GetCustomCamera(cameraTarget);
            if (camera != null)
            {
                camera.m_LookAt = cameraTarget.transform;
            }

            ChangeCurrentCamera(cameraTarget);
        }

        private void ChangeCurrentCamera(CameraTarget cameraTarget, bool easeInOut = true)
        {
            var nextCamera = GetCustomCamera(cameraTarget);
            if (_isEnableCombat && easeInOut)
            {
                // Without a target, the controller's own duration and EaseInOut are used;
                // otherwise the target's settings apply. This is skipped when combat is disabled.
                _brain.m_DefaultBlend.m_Time = cameraTarget == null ? _blendDuration : cameraTarget.BlendDuration;
                _brain.m_DefaultBlend.m_Style = cameraTarget == null ? CinemachineBlendDefinition.Style.EaseInOut : cameraTarget.BlendStyle;
            }

            // Read before any activation changes so it still refers to the outgoing camera.
            var currentCamera = GetCurrentCamera();
            // The combat camera is live only when the chosen target has no custom camera and
            // combat is enabled.
            var isEnabled = nextCamera == null && _isEnableCombat;
            CinemachineVirtualCamera target = isEnabled ? _combatCamera : null;
            _combatCamera.gameObject.SetActive(isEnabled);
            foreach (var camera in _customCamerasList)
            {
                var isEnabledCustom = camera == nextCamera && _isEnableCombat;
                camera.gameObject.SetActive(isEnabledCustom);

                if (isEnabledCustom)
                {
                    target = camera;
                }
            }

            if (currentCamera != null && target != null)
            {
                var cameraTransform = currentCamera.transform;
                // Starts the incoming camera from the outgoing camera's position and rotation.
                target.transform.SetPositionAndRotation(cameraTransform.position, cameraTransform.rotation);
            }
        }
        
        private CinemachineVirtualCamera GetCurrentCamera()
        {
            // The combat camera is checked first, then custom cameras in creation order; the first
            // active one is returned.
            if (_combatCamera.gameObject.activeSelf)
            {
                return _combatCamera;
            }
            
            foreach (var camera in _customCamerasList)
            {
                if (camera.gameObject.activeSelf)
                {
                    return camera;
                }
            }

            return null;
        }

        private CinemachineVirtualCamera GetCustomCamera(CameraTarget cameraTarget)
        {
            // A null target, or one with no created camera, yields null, which ChangeCurrentCamera
            // treats as choosing the combat camera.
            return cameraTarget != null && _customCameras.ContainsKey(cameraTarget)
                ? _customCameras[cameraTarget]
                : null;
        }
    }
}
