/*
 * Shows a weapon mesh that the user spins by dragging horizontally and that turns back to its
 * start angle when released. Meshes arrive through the EVENT_SHOW_WEAPON command, and a null mesh
 * hides the preview and its acquired marker. Update turns mouse movement into a speed, applies it
 * to _yaw and lets it decay each frame.
 */
using Assets.Scripts.Common;
using ServerSide.Time;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.MissionRewards {
    public class WeaponPreview : MonoBehaviour {
        public const string EVENT_SHOW_WEAPON = "WeaponPreview.showWeapon";
        public MeshFilter Filter;
        public GameObject WeaponAcquired;
        private CompositeDisposable _subscriptions;
        private float _currentSpeed;
        private float _yaw;
        private float _startYaw;

        float _speedH = 2.0f;
        float _inertiaK = 1.0f;

        public void Start() {
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Mesh>(EVENT_SHOW_WEAPON, OnShowWeapon));
            
            // Starting with null hides the preview until a mesh is sent.
            OnShowWeapon(null);
        }

        public void OnDestroy() {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        void Update() {
            bool backAnimated = false;
            // The press frame itself matches neither branch, so the axis is not read then and any
            // existing speed keeps decaying.
            if (Input.GetMouseButton(0) && !Input.GetMouseButtonDown(0)) {
                float deltaH = _speedH * Input.GetAxis("Mouse X") ;;

                _currentSpeed = deltaH;
            } else if (!Input.GetMouseButtonDown(0) && !Input.GetMouseButton(0)) {
                float currentYaw = Filter.transform.eulerAngles.y;
                // When released away from the start angle, the preview spins at a fixed _speedH
                // toward it.
                if (currentYaw != _startYaw) {
                    backAnimated = true;
                    if (currentYaw < _startYaw) {
                        _currentSpeed = -_speedH;
                    }
                    else {
                        _currentSpeed = _speedH;
                    }
                }
            }
             
            if(_currentSpeed != 0) {
             
                _yaw -= _currentSpeed;
                Filter.transform.eulerAngles = new Vector3(0, _yaw, 0);
                    
                // Speed decays toward zero by DeltaTime * _speedH * _inertiaK per frame and never
                // changes sign. Example: a speed of 2 at DeltaTime 0.02 loses 0.04 a frame and
                // stops after 50 frames.
                if(Mathf.Sign(_currentSpeed) > 0)
                    _currentSpeed = Mathf.Max(0, _currentSpeed - GameTime.DeltaTime * _speedH * _inertiaK);
                else
                    _currentSpeed = Mathf.Min(0, _currentSpeed + GameTime.DeltaTime * _speedH * _inertiaK);

                if (backAnimated) {
                    // Within one degree of the start, the rotation snaps to it and stops, ending
                    // the return.
                    if (Mathf.Abs(Filter.transform.eulerAngles.y - _startYaw) < 1) {
                        Filter.transform.eulerAngles = new Vector3(0, _startYaw, 0);
                        _currentSpeed = 0;
                    }
                }
            }
        }

        public void OnShowWeapon(Mesh mesh) {
            // Each new mesh takes the current rotation as the angle to return to.
            _yaw = Filter.transform.eulerAngles.y;
            _startYaw = _yaw;
            Filter.mesh = mesh;

            var hasWeapon = mesh != null;
            WeaponAcquired.SetActive(hasWeapon);
            gameObject.SetActive(hasWeapon);

        }
    }
}
