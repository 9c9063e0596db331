/*
 * Moves a Unit along a spline between map slots, driven by server state that arrives on the main
 * command stream. OnMapPointsChanged sets the current and next slots and rebuilds the spline.
 * OnMoveState records the movement state and the progress amount along that spline, and estimates
 * how fast the amount changes. Update then extrapolates the amount each frame and eases the
 * transform toward the matching spline position. All of these handlers read and write the same
 * controller context, and they only receive data between OnEnable and OnDisable.
 */
using System;
using Assets.Scripts.Common;
using ServerSide.Time;
using UnityEngine;
using Yarx;
using Random = UnityEngine.Random;

namespace Network.Client.Movement
{
    [RequireComponent(typeof(Unit))]
    public class MovementSync : MonoBehaviour
    {
        public static float AVERAGE_VELOCITY = 0.85f;

        /// <summary>
        /// Holds every stream subscription made in OnEnable, so OnDisable can drop them all
        /// together.
        /// </summary>
        private CompositeDisposable _subscriptions;
        private readonly MovementController _controller = new MovementController(null);
        /// <summary>
        /// Fraction of the remaining distance covered per frame by the Slerp in Update, so the
        /// easing depends on frame rate.
        /// </summary>
        [SerializeField] public float _smoothing = 0.5f;

        /// <summary>
        /// Estimated progress per second along the spline, taken from the two latest server amounts
        /// and used by Update for extrapolation.
        /// </summary>
        private float _amountVelocity;
        private float _amount;
        private float _lastAmount;
        /// <summary>
        /// Starts negative, so the first state message sees a positive time gap.
        /// </summary>
        private float _lastTime = -1.0f;
        private MovementStates _state;

        public MapPoint CurrentPoint => _controller.Context.CurrentSlot?.Point;
        public MapPoint NextPoint => _controller.Context.NextSlot?.Point;
        /// <summary>
        /// True only when both points are known and their floor numbers differ.
        /// </summary>
        public bool IsChangingFoor => CurrentPoint != null && NextPoint != null && CurrentPoint.FloorNumber != NextPoint.FloorNumber;

        /// <summary>
        /// Sets up fixed-velocity strafing movement at the hero speed from the fight settings, and
        /// seeds the current slot from the unit's point when that point exists.
        /// </summary>
        private void Start()
        {
            MovementContext context = _controller.Context;

            context.Type = MoveType.FixedVelocity;
            context.CurrentUnit = GetComponent<Unit>();
            ServerData.FightSettings settings = ServerData.Storage.GetStorage().FightSettings;
            context.Velocity = settings.HeroVelocity;
            context.Strafe = true;
            MapPoint point = MapPoint.GetPoint(context.CurrentUnit.PointId);
            if (point != null)
            {
                context.CurrentSlot = point.GetSlot();
            }
        }

        public void InitializeDefaultDirection()
        {
            _controller.InitializeDefaultDirection();
        }

        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<MoveData.Direction, MoveData.StateE, int>(
                    "PlayerController.moveButtonStateChange", OnMoveButtonStateChange),
                CommandsStreams.Main.Subscribe<PointsStateData>("Connector.MapPointsChanged", OnMapPointsChanged),
                CommandsStreams.Main.Subscribe<MovementStateData>("Connector.moveState", OnMoveState),
                CommandsStreams.Main.Subscribe<short, BaseData>("Connector.sendMessage", OnSendMessage),
                CommandsStreams.Main.Subscribe<short, BaseData>("Connector.sendUnreliableMessage", OnSendMessage)
            };
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnMoveButtonStateChange(MoveData.Direction direction, MoveData.StateE state, int count)
        {
          
        }

        private void OnMapPointsChanged(PointsStateData data)
        {
            MovementContext context = _controller.Context;

            context.CurrentSlot = GetSlot(data.CurrentPointId, data.CurrentSlotIndex);
            // GetSlot yields null for an unknown point, and then the spline is left as it was.
            context.NextSlot = GetSlot(data.NextPointId, data.NextSlotIndex);
            context.Direction = data.Direction;

            if (context.NextSlot != null)
            {
                _controller.UpdateSpline();
            }
        }

        private void OnMoveState(MovementStateData data)
        {
            // Transitions are detected against the old state before it is overwritten, so leaving
            // Run and entering Run each post their follow event once.
            if (_state != data.State)
            {
                if (data.State == MovementStates.Run)
                {
                    CommandsStreams.Main.OnNext("MovementAgent.startFollowing");
                    _amountVelocity = 0;
                    _amount = _lastAmount = data.Amount;
                    // Resetting the time here means the gap computed below is zero when no game
                    // time has passed, so the fallback rate applies.
                    _lastTime = GameTime.Time;
                }

                if (_state == MovementStates.Run)
                {
                    CommandsStreams.Main.OnNext("MovementAgent.stopFollowing");
                }

                _state = data.State;
            }

            float deltaTime = GameTime.Time - _lastTime;
            float deltaAmount = Mathf.Abs(_lastAmount - data.Amount);
            _lastTime = GameTime.Time;
            // Example: amounts 0.2 then 0.5 arriving 0.6 s apart give 0.3 / 0.6 = 0.5 per second.
            // Abs keeps the rate non-negative, and a zero time gap falls back to 0.85.
            _amountVelocity = deltaTime > 0 ? deltaAmount / deltaTime : 0.85f;
            _amount = _lastAmount = data.Amount;
            _controller.Context.Amount = _amount;
        }

        /// <summary>
        /// Watches outgoing messages on both the reliable and unreliable streams, and applies the
        /// rotation of TargetRay messages to the controller's orientation.
        /// </summary>
        private void OnSendMessage(short msgType, BaseData baseData)
        {
            if (msgType == MsgType.TargetRay)
            {
                TargetRayData data = baseData as TargetRayData;
                _controller.UpdateOrientation(data.Rotation);
            }
        }

        private void Update()
        {
            if (_state == MovementStates.Idle)
            {
                return;
            }


            MovementContext context = _controller.Context;
            Unit currentUnit = context.CurrentUnit;

            if (_state == MovementStates.Run)
            {
                _controller.UpdatePlayerAnimatorOrientation(_amount);
                currentUnit.transform.position = Vector3.Slerp(currentUnit.transform.position, _controller.GetPosition(Mathf.Clamp01(_amount)), _smoothing);
                // Advances the amount after placing the unit, which keeps it moving between server
                // updates. The position lookup clamps the amount to 0..1, while the stored amount
                // itself can run past 1.
                _amount += _amountVelocity*GameTime.DeltaTime;
            }
            else if (_state == MovementStates.RunOut)
            {
                // RunOut eases toward the last server amount without extrapolating.
                currentUnit.transform.position = Vector3.Slerp(currentUnit.transform.position, _controller.GetPosition(Mathf.Clamp01(_lastAmount)), _smoothing);
            }

            _controller.NormilizeRotation();
        }

        /// <summary>
        /// Returns null when the point id is unknown, and otherwise returns whatever the point
        /// gives for that slot index.
        /// </summary>
        private MapPoint.SlotData GetSlot(int pointId, int index)
        {
            MapPoint point = MapPoint.GetPoint(pointId);

            if (point == null)
            {
                return null;
            }

            MapPoint.SlotData slot = point.GetSlotByIndex(index);
            return slot;
        }
    }
}
