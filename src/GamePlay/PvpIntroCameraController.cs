/*
 * During the intro HUD state, spawns an animated camera dummy parented to a neutral map point and
 * copies its camera bone onto the camera each frame. When the dummy's animation reports arrival,
 * the bone pose is recorded and the camera blends from it to the camera holder over the final
 * blend time. Leaving Intro makes the player aim at the intro's map point, either at once or after
 * the remaining blend time.
 */
using System;
using ServerSide.Time;
using Network;
using Network.Client.Movement;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using Assets.Scripts.Common;
using Tools;

namespace GamePlay
{
    public partial class PvpIntroCameraController : MonoBehaviour, ICameraController
    {
        private Vector3 _startPosition;

        [SerializeField] private AnimatedCameraDummy _animatedCameraDummy;
        [SerializeField] protected float _finalBlendTime = 3f;

        private AnimatedCameraDummy _animatedCameraDummyInstance;

        private float _timer;
        /// <summary>
        /// False while the dummy drives the camera. The animation's arrival callback sets it.
        /// </summary>
        private bool _isBlendToCameraHolder;
        private Quaternion _startRotation;

        private HudStateData.HudState _hudState;
        private CompositeDisposable _subscriptions;
        private int _playerFocusPointId;

        public void Start()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<HudStateData>(
                    "Connector.hudStateChanged",
                    new Callback<HudStateData>(OnHudStateChanged)
                )
            };
        }

        public void OnDestroy()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public bool IsActive()
        {
            // The timer keeps the controller active after Intro ends, until the final blend
            // finishes.
            return (_hudState == HudStateData.HudState.Intro || _timer > 0);
        }

        public bool UpdateCameraTransform(UnityEngine.Camera camera, Transform cameraHolder)
        {
            if (_hudState != HudStateData.HudState.Intro && _timer <= 0)
                return false;

            // After arrival, once the timer has run out the camera is not moved. The method still
            // returns true while the state is Intro.
            if (_isBlendToCameraHolder)
            {
                if (_timer > 0)
                {
                    // The factor falls from 1 to 0, so the blend ends at the holder. Vector3.Slerp
                    // treats positions as vectors from the world origin, so the path curves around
                    // the origin rather than running straight.
                    var time = _timer / _finalBlendTime;
                    camera.transform.position = Vector3.Slerp(cameraHolder.position, _startPosition, time);
                    camera.transform.rotation = Quaternion.Slerp(cameraHolder.rotation, _startRotation, time);
                    _timer -= GameTime.DeltaTime;
                }
            }
            else
            {
                camera.transform.position = _animatedCameraDummyInstance.CameraBone.position;
                camera.transform.rotation = _animatedCameraDummyInstance.CameraBone.rotation;
            }

            return true;
        }

        private void OnHudStateChanged(HudStateData data)
        {
            if (_hudState == HudStateData.HudState.Intro &&
                data.State != HudStateData.HudState.Intro)
            {
                if (_timer <= 0)
                {
                    IntroCameraController.FocusPlayerOnPoint(_playerFocusPointId);
                }
                else
                {
                    // The focus is delayed until just after the remaining blend time.
                    var focusTime = _timer + Mathf.Epsilon;
                    Assets.Scripts.Common.Utils.StartDelayedCoroutine(this, focusTime, () => IntroCameraController.FocusPlayerOnPoint(_playerFocusPointId));
                }
            }

            _hudState = data.State;
            if (data.State == HudStateData.HudState.Intro)
            {
                _isBlendToCameraHolder = false;
                _playerFocusPointId = data.CamPointId;
                // Each entry into Intro spawns a new dummy.
                InstantiateAnimatedCameraDummy();
            }
        }

        private void InstantiateAnimatedCameraDummy()
        {
            var playerUnit = Unit.GetPlayerUnit();
            if (playerUnit != null)
            {
                _animatedCameraDummyInstance = Instantiate(_animatedCameraDummy, Vector3.zero, Quaternion.identity);
                var mapPoint = GetCenterAllyPoint();
                if (mapPoint != null)
                {
                    // With worldPositionStays false, the dummy's zero local pose puts it exactly
                    // on the map point. If no point is found, it stays at the world origin.
                    _animatedCameraDummyInstance.transform.SetParent(mapPoint.transform, false);
                }

                _animatedCameraDummy.transform.localPosition = Vector3.zero;
                _animatedCameraDummy.transform.rotation = Quaternion.identity;
                // Passes OnCameraArrived as the dummy's arrival callback.
                _animatedCameraDummyInstance.StartAnimation(OnCameraArrived);
            }
        }

        private void OnCameraArrived()
        {
            _isBlendToCameraHolder = true;
            _timer = _finalBlendTime;
            _startPosition = _animatedCameraDummyInstance.CameraBone.transform.position;
            _startRotation = _animatedCameraDummyInstance.CameraBone.transform.rotation;
        }

        private MapPoint GetCenterAllyPoint()
        {
            MapPoint result = null;
            CommandsStreams.Main.OnNext("MapPoint.getPoints",
                (Action<MapPoint>)(mapPoint =>
                {
                    // Picks a neutral point (group 0) with exactly two neighbours. If several
                    // match, the last one wins, and only points delivered during the OnNext call
                    // are considered.
                    if (mapPoint.GroupId == 0 &&
                        mapPoint.Neighbors.Count == 2)
                    {
                        result = mapPoint;
                    }
                }));
            return result;
        }
    }
}
