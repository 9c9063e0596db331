/*
 * Drives the camera during the intro HUD state and then blends it back to the gameplay camera
 * holder. It listens for HUD state changes and for a request that hands back the intro start
 * position through a callback. While the state is Intro, each UpdateCameraTransform call
 * recomputes a pose from the player's movement context and the ally's position. When the state
 * leaves Intro, or the movement passes a progress threshold, SetTimer switches to Game and starts
 * a timed lerp from the last intro pose toward the holder. UpdateCameraTransform returns false
 * once neither applies, so the caller can use another controller.
 */
using System;
using ServerSide.Time;
using Network;
using Network.Client.Movement;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using Assets.Scripts.Common;
using Tools;

namespace GamePlay
{
    public partial class IntroCameraController : MonoBehaviour, ICameraController
    {
        [SerializeField]
        private Vector3 _middlePointOffset;
        [SerializeField]
        private Vector3 _ownerOffset;
        /// <summary>
        /// Last intro pose, together with _rotation. It is the far end of the exit blend.
        /// </summary>
        private Vector3 _position;

        public const string EVENT_GET_START_POSITION = "IntroCameraController.updateCameraPosition";

        [SerializeField] private float _lerpTime;
        /// <summary>
        /// Movement progress past which the exit blend starts on its own, without waiting for a HUD
        /// change.
        /// </summary>
        [Range(0, 1)] [SerializeField] private float _startFightBlend = 1;
        /// <summary>
        /// Movement progress past which the camera begins sliding from the pair midpoint toward the
        /// owner pose.
        /// </summary>
        [Range(0, 1)] [SerializeField] private float _startShowingOwner = 0.3f;
        [SerializeField] private AnimationCurve _playerRotationCurve;

        private HudStateData.HudState _hudState;
        private CompositeDisposable _subscriptions;
        private float _timer;
        private Quaternion _rotation;
        private Quaternion _startRotation;
        /// <summary>
        /// Map point id received with the Intro state. Once the intro ends, the player is told to
        /// aim at this point.
        /// </summary>
        private int _playerFocusPointId;
        /// <summary>
        /// Cached ally. Once one is found, later lookups reuse it.
        /// </summary>
        private Unit _ally;

        public void Start()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<HudStateData>(
                    "Connector.hudStateChanged",
                    new Callback<HudStateData>(OnHudStateChanged)
                ),

                CommandsStreams.Main.Subscribe<Action<Vector3>>(
                    EVENT_GET_START_POSITION,
                    new Callback<Action<Vector3>>(GetStartPosition)
                )
            };
        }

        private void GetStartPosition(Action<Vector3> returnStartPosition)
        {
            returnStartPosition.SafeInvoke(GetStartPosition());
        }

        public void OnDestroy()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public bool IsActive()
        {
            // The timer keeps the controller active after the state leaves Intro, so the exit
            // blend can finish.
            return (_hudState == HudStateData.HudState.Intro || _timer > 0);
        }

        public bool UpdateCameraTransform(UnityEngine.Camera camera, Transform cameraHolder)
        {
            if (_hudState != HudStateData.HudState.Intro && _timer <= 0)
                return false;

            if (_timer > 0)
            {
                // The factor falls from 1 to 0, so the camera starts at the intro pose and ends at
                // the holder. With _lerpTime 2 and 0.5 s left it is 0.25, a quarter of the way
                // from the holder toward the intro pose.
                var time = _timer / _lerpTime;
                camera.transform.position = Vector3.Lerp(cameraHolder.position, _position, time);
                camera.transform.rotation = Quaternion.Lerp(cameraHolder.rotation, _rotation, time);
                _timer -= GameTime.DeltaTime;
            }
            else
            {
                // During the intro the pose is recomputed each frame. This call may start the
                // timer itself, and then the next frame takes the blend branch.
                SetCameraPosition(out _position, out _rotation);
                camera.transform.position = _position;
                camera.transform.rotation = _rotation;
            }

            return true;
        }

        private void OnHudStateChanged(HudStateData data)
        {
            // This fires only on the first change away from Intro when no blend is running yet.
            // That keeps the focus and the fog change from repeating.
            if (_hudState == HudStateData.HudState.Intro &&
                data.State != HudStateData.HudState.Intro &&
                _timer <= 0)
            {
                SetCameraPosition(out _position, out _rotation);
                SetTimer(_lerpTime);
                FocusPlayerOnPoint(_playerFocusPointId);
            }

            // The new state is stored after the check, so the check compares against the previous
            // state.
            _hudState = data.State;
            if (_hudState == HudStateData.HudState.Intro)
            {
                var playerUnit = Unit.GetPlayerUnit();
                _playerFocusPointId = data.CamPointId;
                // The player's rotation when the intro begins. SetCameraPosition lerps from it.
                _startRotation = playerUnit.transform.rotation;
            }
        }

        public static void FocusPlayerOnPoint(int pointId)
        {
            // An unknown point id sends nothing.
            var focusPoint = MapPoint.GetPoint(pointId);
            if (focusPoint == null)
                return;

            CommandsStreams.Main.OnNext("playerAimingManager.focusOnPoint", focusPoint.transform.position);
        }

        private void SetTimer(float time)
        {
            _timer = time;
            // Forcing Game here means a later HUD event no longer sees Intro as the previous
            // state. The blend also keeps running even if the server is still in Intro.
            _hudState = HudStateData.HudState.Game;
            CommandsStreams.Main.OnNext("FogController.StartLerpFog", FogController.FogState.TopDown);
        }

        private Vector3 GetStartPosition()
        {
            var playerUnit = Unit.GetPlayerUnit();
            var playerRotation = playerUnit.transform.rotation;

            var ally = GetAlly(playerUnit);

            if (ally == null)
            {
                // With no ally, the camera sits at the owner offset turned by the player's
                // rotation.
                return playerUnit.transform.position + playerRotation * _ownerOffset;
            }

            // The sign of the ally's local x is +1 when the ally is to the player's right or
            // straight ahead, and -1 when to the left. It mirrors the offset toward the ally: x =
            // 2 becomes -2 for an ally on the left.
            var allySide = Mathf.Sign(playerUnit.transform.InverseTransformPoint(ally.transform.position).x);
            var middlePointOffset = Assets.Scripts.Common.Utils.ChangeX(_middlePointOffset, _middlePointOffset.x * allySide);
            var middlePoint = (ally.transform.position + playerUnit.transform.position) / 2 + playerRotation * middlePointOffset;

            return middlePoint;
        }

        private void SetCameraPosition(out Vector3 position, out Quaternion rotation)
        {
            var playerUnit = Unit.GetPlayerUnit();
            var playerRotation = playerUnit.transform.rotation;
            var contextAmount = 0f;
            // The lambda writes into locals that the code below reads. Those reads see its values
            // only if the handler calls it during OnNext. Otherwise they keep the player's current
            // rotation and zero progress.
            CommandsStreams.Server.OnNext(
                "movementController.getContext",
                playerUnit,
                new Action<MovementContext>(context =>
            {
                // Prefers the slot being moved toward and falls back to the current one. A slot
                // without a point leaves the defaults untouched.
                var point = context.NextSlot == null
                    ? context.CurrentSlot.Point
                    : context.NextSlot.Point;

                if (point == null)
                    return;

                // The camera rotation follows progress linearly. The unit's own rotation is eased
                // by the curve.
                playerRotation = Quaternion.Lerp(_startRotation, point.transform.rotation, context.Amount);
                
                var amount = _playerRotationCurve.Evaluate(context.Amount);
                playerUnit.transform.rotation = Quaternion.Lerp(playerUnit.transform.rotation, point.transform.rotation, amount);

                if (context.Amount > _startFightBlend && _timer <= 0)
                {
                    SetTimer(_lerpTime);
                }

                contextAmount = context.Amount;
            }));


            var ally = GetAlly(playerUnit);

            if (ally == null)
            {
                position = playerUnit.transform.position + playerRotation * _ownerOffset;
                rotation = playerRotation;
            }
            else
            {
                var isShownOwner = (contextAmount > _startShowingOwner);

                var allySide = Mathf.Sign(playerUnit.transform.InverseTransformPoint(ally.transform.position).x);
                var middlePointOffset = Assets.Scripts.Common.Utils.ChangeX(_middlePointOffset, _middlePointOffset.x * allySide);
                var posA = (ally.transform.position + playerUnit.transform.position) / 2 +
                           playerRotation * middlePointOffset;

                if (isShownOwner)
                {
                    var ownerClippedOffset = Assets.Scripts.Common.Utils.ChangeX(_ownerOffset, _ownerOffset.x * allySide);
                    // This factor is 0 at _startShowingOwner and 1 at _startFightBlend. With 0.3
                    // and 1 and progress 0.65 it is 0.5, halfway between the midpoint and the
                    // owner pose. Vector3.Lerp clamps values beyond that range.
                    var lerpFactor = (contextAmount - _startShowingOwner) / (_startFightBlend - _startShowingOwner);
                    var posB = playerUnit.transform.position + playerRotation * ownerClippedOffset;

                    var newPos = Vector3.Lerp(posA, posB, lerpFactor);

                    position = newPos;
                }
                else
                {
                    position = posA;
                }

                rotation = playerRotation;
            }
        }

        private Unit GetAlly(Unit playerUnit)
        {
            if(_ally == null)
            {
                _ally = Unit.GetAllyUnit();

                if(_ally == null)
                {
                    // If there is no dedicated ally, any other unit in the player's group is used.
                    _ally = Unit.GetUnit(unit => unit.GroupId == playerUnit.GroupId && unit != playerUnit);
                }
            }
            return _ally;
        }
    }
}
