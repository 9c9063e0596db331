/*
 * Tracks a unit's place on a movement track as one value, _currentValue, which
 * PlayerMovementManager converts to amounts and positions. On the client, Apply turns the input
 * direction into a clamped step, moves the unit and sends a Move message. It also records the step
 * in a 200-entry ring at _index. OnAcceptMove then rebuilds the value from the server's
 * acknowledged amount plus the steps recorded after that index. On the server, AddState clamps and
 * applies each incoming step, keeps timestamped inputs in a 20-entry buffer and replies with an
 * acknowledgement. UpdateLogic places the unit by interpolating those inputs 100 ms in the past.
 * Stamina drains while running and recovers after a delay.
 */
using Assets.Scripts.Common;
using GamePlay.Bezier;
using ServerData;
using ServerSide;
using ServerSide.Time;
using UnityEngine;
using UnityEngine.Networking;
using Yarx;

namespace Network.Client.Movement
{
    public class PlayerMovementController : System.IDisposable
    {
        public const string EVENT_ACCEPT_MOVE = "PlayerMovementController.AcceptMove";
        public const string EVENT_DECLINE_MOVE = "PlayerMovementController.DeclineMove";
        public const string EVENT_RESET = "PlayerMovementController.Reset";

        /// <summary>
        /// Caps a single step, both when the client builds it in Apply and when the server receives
        /// it in AddState.
        /// </summary>
        public const float MAX_DELTA = 5f;

        /// <summary>
        /// One server-side input sample. Timestamp is network time in milliseconds, moved back by
        /// the sender's delay. Sign is the negated sign of that step's delta.
        /// </summary>
        public struct InputState
        {
            public float Value;
            public int Timestamp;
            public float Sign;
        }
        
        /// <summary>
        /// Reported together with the stamina level on "Connector.movementBooster".
        /// </summary>
        public enum StateE
        {
            None,
            Expenditure,
            Waiting,
            Charging
        }
        
        /// <summary>
        /// The client's ring of sent steps, indexed by the message index. Replay in OnAcceptMove
        /// reads only entries that are still in the ring.
        /// </summary>
        private const int STATES_COUNT = 200;
        /// <summary>
        /// The server's input history, oldest first. When it is full, the oldest entry is dropped.
        /// </summary>
        private const int INPUT_STATES_COUNT = 20;

        private readonly float[] _states = new float[STATES_COUNT];
        private readonly Unit _unit;
        private readonly InputState[] _inputStates = new InputState[INPUT_STATES_COUNT];

        private float _velocity;
        /// <summary>
        /// Stamina is kept in the range 0 to 1 and starts full.
        /// </summary>
        private float _stamina = 1;
        private bool _isRunning;
        private float _currentValue;
        private CompositeDisposable _subscriptions;
        private readonly FightSettings _fightSettings;

        private int _index;
        private int _inputIndex;

        private StateE _staminaState;
        private float _staminaTimerBeforeRecovery;
        
        private bool _blockByConsumable;
        private MovementController _movementController;
        
        private bool _isAlly;

        /// <summary>
        /// Both public constructors chain here to load the fight settings.
        /// </summary>
        private PlayerMovementController()
        {
            _fightSettings = Storage.GetStorage().FightSettings;
        }

        /// <summary>
        /// The client constructor subscribes to the server's replies and takes its velocity from
        /// the local user's dash skill.
        /// </summary>
        public PlayerMovementController(Unit unit) : this()
        {
            _unit = unit;
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<AcceptMoveData>(EVENT_ACCEPT_MOVE, OnAcceptMove),
                CommandsStreams.Main.Subscribe<DeclineMoveData>(EVENT_DECLINE_MOVE, OnDeclineMove),
                CommandsStreams.Main.Subscribe<ResetMoveData>(EVENT_RESET, OnReset),
                CommandsStreams.Main.Subscribe<HudStateData>("Connector.hudStateChanged", OnHudStateChange)
            };
            SetVelocity(UserInfo.GetUserInfo().GetTotalSkillValue("DASH_ABILITY"));
        }

        /// <summary>
        /// The server constructor takes its velocity from that player's skill and subscribes to
        /// nothing.
        /// </summary>
        public PlayerMovementController(Player player) : this()
        {
            _unit = player.CurrentUnit;
            SetVelocity(player.GetTotalSkillValue("DASH_ABILITY"));
        }

        public float CurrentValue
        {
            get { return _currentValue; }
        }

        public void SetCurrentValue(ISender sender, float value)
        {
            _currentValue = value;
            SendCameraPosition();
        }

        /// <summary>
        /// Places the unit at the value the server sends. On an active client it also builds a
        /// MovementController with no player, on a slot at a newly created point, using fixed
        /// velocity and strafing. That controller is started later, when the HUD enters its intro.
        /// </summary>
        private void OnReset(ResetMoveData data)
        {
            _currentValue = data.Value;
            SendCameraPosition();
            
            if (NetworkClient.active)
            {
                _movementController = new MovementController(null);
                var context = _movementController.Context;
                var point = MapPoint.CreatePoint(data.PointId, data.PointPosition, data.PointRotation);
                
                context.CurrentUnit = _unit;
                context.CurrentSlot = point.GetSlot();
                context.Type = MoveType.FixedVelocity;
                context.Velocity = _velocity;
                context.Strafe = true;

                _unit.transform.position = data.Position;

                _isAlly = data.IsAlly;
            }
        }

        private void OnHudStateChange(HudStateData data)
        {
            // Acts only for the local player's unit, during the intro, and only after OnReset has
            // built a controller. It hands over this side's spline.
            if (NetworkClient.active && data.State == HudStateData.HudState.Intro && _unit.IsPlayer && _movementController != null)
            {
                var spline = GamePlay.PlayerMovementManager.Get().GetSpline(_isAlly);
                _movementController.Run(spline);
            }
        }

        private void OnAcceptMove(AcceptMoveData data)
        {
            var movementManager = GamePlay.PlayerMovementManager.Get();
            // The server's amount is converted back to the track value.
            var value = movementManager.AngleByAmount(data.Value);
            // Replay starts at the step after the acknowledged one. It wraps at STATES_COUNT.
            var index = data.Index + 1;
            
            if (index >= STATES_COUNT)
            {
                index = 0;
            }

            var delta = 0f;

            // Sums the steps from the one after the acknowledged index up to, but not including,
            // _index (the next free slot). Example: an acknowledgement of 7 with _index 10 adds
            // steps 8 and 9. An acknowledgement of 199 with _index 2 wraps and adds steps 0 and 1.
            // When the acknowledgement is the last step sent, nothing is added.
            while (index != _index)
            {
                delta += _states[index];
                if (++index >= STATES_COUNT)
                {
                    index = 0;
                }
            }

            _currentValue = movementManager.Clamp(value + delta);
            _unit.transform.position = movementManager.GetPosition(_currentValue);
        }

        private void OnDeclineMove(DeclineMoveData data)
        {
        }

        public void Update()
        {
            // While the reset-built controller is doing something other than idling, it drives the
            // unit, and stamina is not updated.
            if (_movementController != null && _movementController.GetMovementState() != MovementStates.Idle)
            {
                _movementController.UpdateLogic();
                return;
            }

            UpdateStamina(_isRunning, UnityEngine.Time.deltaTime);
        }

        public void UpdateLogic()
        {
            if (NetworkServer.active && _inputIndex > 0)
            {
                var movementManager = GamePlay.PlayerMovementManager.Get();
                var tempValue = _currentValue;
                
                var sign = 0f;
                // Samples the input history 100 ms behind the current network time, so a later
                // input is usually on hand to interpolate toward.
                var timestamp = GetInterpolationTimestamp(NetworkTransport.GetNetworkTimestamp());

                var leftIndex = GetLeftIndex(timestamp);
                
                if (_inputIndex > 0)
                {
                    var leftInputState = _inputStates[leftIndex];
                    var rightIndex = leftIndex + 1;
                    if (rightIndex < _inputIndex)
                    {
                        var rightInputState = _inputStates[rightIndex];
                        // Example: an input at 1000 with value 10 and one at 1040 with value 14,
                        // sampled at 1010, give t = 0.25 and a value of 11. The left input's sign
                        // is used because t is not above 0.5.
                        var t = (timestamp - leftInputState.Timestamp) / (float) (rightInputState.Timestamp - leftInputState.Timestamp);
                        tempValue = Mathf.Lerp(leftInputState.Value, rightInputState.Value, t);
                        sign = t > 0.5f ? rightInputState.Sign : leftInputState.Sign;
                    }
                    else
                    {
                        // With no later input, the unit holds the last known value.
                        tempValue = leftInputState.Value;
                        sign = leftInputState.Sign;
                    }
                }

                UpdatePosition(movementManager.MoveToPosition(tempValue, _unit.transform.forward, sign));
            }
        }

        private void SetVelocity(float dashVelocity)
        {
            // A positive dash skill value replaces the default HeroVelocity.
            _velocity = dashVelocity > 0 ? dashVelocity : _fightSettings.HeroVelocity;
        }

        public void BlockByConsumable(bool value)
        {
            _blockByConsumable = value;
        }

        public void AddState(Player player, MoveData data)
        {
            if (NetworkServer.active)
            {
                var movementManager = GamePlay.PlayerMovementManager.Get();

                var connection = player.Connection;
                byte error;
                // The estimated delay since the client sent the message, in milliseconds. It is
                // used to back-date the stored input.
                var delta = NetworkTransport.GetRemoteDelayTimeMS(connection.hostId, connection.connectionId, data.Timestamp, out error);
                // A NaN step counts as 0. Any other step is clamped to ±MAX_DELTA, so one message
                // cannot move the unit far.
                var moveDelta = float.IsNaN(data.Delta) ? 0f : Mathf.Clamp(data.Delta, -MAX_DELTA, MAX_DELTA);
                _currentValue = movementManager.Clamp(_currentValue + moveDelta);
                
                if (!Mathf.Approximately(moveDelta, 0f))
                {
                    player.CurrentUnit.SetIsRunning(true);
                }

                var newAmount = movementManager.AmountByAngle(_currentValue);
                var timestamp = NetworkTransport.GetNetworkTimestamp();
                AddInput(new InputState() {Value = _currentValue, Timestamp = timestamp - delta, Sign = -Mathf.Sign(moveDelta)});
                // The acknowledgement carries the client's index, so the client knows which of its
                // own later steps to replay.
                player.Send<AcceptMoveData>(AcceptMoveData.MsgType, AcceptMoveData.Create(data.Index, newAmount));

                // Runs after the new input is added. The newest entry is at least as late as the
                // sampling time, so it survives the pruning.
                RemoveOldInputs(timestamp);
            }
            else
            {
                // On a client this only copies the value the message carries.
                _currentValue = data.CurrentValue;
            }
        }

        private void AddInput(InputState state)
        {
            if (_inputIndex < INPUT_STATES_COUNT)
            {
                _inputStates[_inputIndex++] = state;
            }
            else
            {
                // When the buffer is full, every entry shifts down one place and the oldest is
                // dropped, so the buffer stays ordered by arrival.
                for (var i = 0; i < _inputIndex - 1; ++i)
                {
                    _inputStates[i] = _inputStates[i + 1];
                }

                _inputStates[_inputIndex - 1] = state;
            }
        }

        private void RemoveOldInputs(int timestamp)
        {
            // Drops the inputs before the interpolation lower bound and keeps that bound. Example:
            // timestamps 900, 950, 1000 and 1050 at time 1100 give a target of 1000 and a left
            // index of 1. Only the entry at 900 is removed.
            var leftIndex = GetLeftIndex(GetInterpolationTimestamp(timestamp));
            if (leftIndex == 0)
            {
                return;
            }
            
            for (var i = leftIndex; i < _inputIndex; ++i)
            {
                _inputStates[i - leftIndex] = _inputStates[i];
            }

            _inputIndex -= leftIndex;
        }
        
        /// <summary>
        /// Expects timestamps in ascending order. Returns the last index whose timestamp is before
        /// the target. Returns 0 when no timestamp is before it or the buffer is empty, and the
        /// last index when every timestamp is before it.
        /// </summary>
        private int GetLeftIndex(int timestamp)
        {
            var index = 0;
            while (index < _inputIndex && _inputStates[index].Timestamp < timestamp)
            {
                ++index;
            }

            if (index > 0)
            {
                --index;
            }

            return index;
        }
        
        private int GetInterpolationTimestamp(int timestamp)
        {
            return timestamp - 100;
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void Apply(MoveData.Direction direction, float deltaTime)
        {
            // No direction, a stun, a consumable block or death all stop the run. If the unit was
            // running, SetIsRunning then sends StopMove.
            if (direction == MoveData.Direction.None || _unit.StunState != Unit.StunStateE.Normal || _blockByConsumable || !_unit.IsAlive)
            {
                SetIsRunning(false);
                return;
            }

            // With stamina empty, the speed is scaled down by the settings' multiplier.
            var speedMuliplier = _stamina > 0f ? 1f : _fightSettings.SpeedMultiplierWithoutBooster;
            var movementManager = GamePlay.PlayerMovementManager.Get();
            var deltaAngle = movementManager.GetDeltaAngle(deltaTime * _velocity * speedMuliplier);

            // The step is clamped to between 0 and MAX_DELTA before its sign is set, so Right
            // becomes a negative step.
            deltaAngle = Mathf.Clamp(deltaAngle, 0f, MAX_DELTA);
            if (direction == MoveData.Direction.Right)
            {
                deltaAngle = -deltaAngle;
            }

            // Move may shorten the step to the distance actually covered. Only a real move is sent
            // and recorded. The message carries _index before the increment, and that is the index
            // OnAcceptMove receives back.
            if (Move(ref deltaAngle))
            {
                CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", MsgType.Move, MoveData.Create(_currentValue, deltaAngle, _index));
                CommandsStreams.Main.OnNext("StoryController.EventMove");

                _states[_index++] = deltaAngle;
                
                if (_index >= STATES_COUNT)
                {
                    _index = 0;
                }
            }
        }
        
        private bool Move(ref float deltaAngle)
        {
            var movementManager = GamePlay.PlayerMovementManager.Get();
            // The manager works out the new position from the current value, the unit's facing and
            // the requested step.
            var result = movementManager.GetPosition(_currentValue, _unit.transform.forward, deltaAngle);
            SetIsRunning(result.IsMoving);

            if (!result.IsMoving)
            {
                return false;
            }

            UpdatePosition(result);
            // The new value is aligned, and the step that was actually applied is written back
            // through the ref parameter for sending and recording.
            _currentValue = movementManager.Align(result.Angle);
            deltaAngle = result.DeltaAnlge;
            SendCameraPosition();

            return true;
        }

        private void UpdatePosition(GamePlay.PlayerMovementManager.PositionResult result)
        {
            _unit.transform.position = result.Position;
            _unit.SetAnimatorFloat("Orientation", result.Orientation);
        }

        private void SendCameraPosition()
        {
            if (_unit.IsPlayer)
            {
                var amount = GamePlay.PlayerMovementManager.Get().NormalizeAngle(_currentValue);
                CommandsStreams.Main.OnNext("TopDownCameraManager.UpdateAmount", amount);
            }
        }

        private bool HasStamina()
        {
            return _stamina > 0;
        }

        private void SetIsRunning(bool isRunning)
        {
            // StopMove is sent only on a change from running to not running, so repeated stops
            // send one message.
            if (_isRunning && !isRunning) {
                CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", MsgType.StopMove, StopMoveData.Create());
            }
            
            _isRunning = isRunning;
            _unit.SetIsRunning(isRunning);
        }

        private void UpdateStamina(bool isRunning, float deltaTime)
        {
            var prevHasStamina = HasStamina();
            var isStun = _unit.StunState != Unit.StunStateE.Normal;

            // A stun pauses recovery and restarts the recovery delay.
            if (isStun)
            {
                _staminaState = StateE.Waiting;
                _staminaTimerBeforeRecovery = _fightSettings.StaminaRecoveryDelay;
            }
            else if (isRunning)
            {
                _staminaTimerBeforeRecovery = _fightSettings.StaminaRecoveryDelay;

                if (_stamina > 0)
                {
                    // Drains StaminaExpenditureSpeed percent per second. Example: a speed of 50
                    // empties full stamina in 2 seconds.
                    _stamina -= Time.deltaTime * _fightSettings.StaminaExpenditureSpeed / 100f;
                    _staminaState = StateE.Expenditure;
                }
                else
                {
                    _staminaState = StateE.Waiting;
                }
            }
            else
            {
                // Recovery begins only after StaminaRecoveryDelay seconds without running.
                _staminaTimerBeforeRecovery -= deltaTime;

                if (_staminaTimerBeforeRecovery <= 0)
                {
                    _stamina += deltaTime * (_fightSettings.StaminaRecoverySpeed / 100f);
                    _staminaState = StateE.Charging;
                }
            }

            _stamina = Mathf.Clamp01(_stamina);
            CommandsStreams.Main.OnNext("Connector.movementBooster", _staminaState, _stamina);

            // The exhaustion messages fire only when stamina crosses zero in either direction.
            if (prevHasStamina == HasStamina())
            {
                return;
            }
            
            // hasStamina holds the negation, so true here means stamina has run out and
            // EnableExhausted is sent.
            var hasStamina = !HasStamina();

            _unit.SetExhausted(hasStamina);
            if (hasStamina) {
                CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", MsgType.EnableExhausted, EnableExhaustedData.Create());
            }
            else {
                CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", MsgType.DisableExhausted, DisableExhaustedData.Create());
            }
        }
    }
}
