/*
 * Flying swoop attack driven by a four-state machine. The unit flies from its start to a point
 * beside the target, optionally pauses there for AttackTime, sweeps a half-circle of Radius while
 * rising by the start-to-target height gap, then flies back to its start. BeginInvoke fixes the
 * geometry and splits FlyOutTime between the arc and the return flight in proportion to path
 * length. Invoke advances _timer and the state on each tick and sets the rotation. Break jumps to
 * the return flight, and LastInvoke snaps the unit back to its start position.
 */
using System;
using Network.Client;
using UnityEngine;

namespace Network.AI
{
    [Serializable]
    public partial class FlightAttackAction : ActionBase
    {
        /// <summary>
        /// _centerCircle is the arc's centre and _returnPoint is where the return flight begins.
        /// _targetAttackPoint is recomputed on each fly-in tick so that it follows the target.
        /// </summary>
        private Vector3 _centerCircle;
        private Vector3 _heightOffset;
        private Vector3 _returnPoint;
        private Vector3 _startPosition;
        private Vector3 _targetAttackPoint;
        private Vector3 _totalHeight;
        private Vector3 _unitRight;

        public float Offset = 1.5f;
        public float HeightOffset = -1f;
        public float Radius = 1.5f;
        public float FlyInTime = 1f;
        public float FlyOutTime = 1f;

        public float FrontOffset;
        public float AttackTime;

        private State _currentState;
        private float _timer;
        private Transform _target;
        private Transform _currentUnitTransform;
        private float _startAngle;

        /// <summary>
        /// Phase durations fixed in BeginInvoke. The rotation and fly-out times together add up to
        /// FlyOutTime.
        /// </summary>
        private float _flyInTime = 1F;
        private float _rotationTime = 1F;
        private float _flyOutTime = 1F;

        private Client.Player _opponent;

        public override bool IsAvailable(Bot bot)
        {
            var currentSlot = bot.CurrentSlot.Point;
            // The opponent is cached here and then used by BeginInvoke and Attack, so IsAvailable
            // has to run before the action starts.
            _opponent = GetOpponent(bot);
            return base.IsAvailable(bot) && _opponent != null && currentSlot.RadiusMeleeAttack > 0.0f;
        }

        private Client.Player GetOpponent(Bot bot)
        {
            var opponent = bot.GetOpponent();
            return opponent != null && opponent.CurrentUnit != null ? opponent : null;
        }

        public override float BeginInvoke(Bot bot)
        {
            bot.CurrentUnit.IsFiring = true;
            _target = bot.GetTarget(_opponent);
            _currentUnitTransform = bot.CurrentUnit.transform;
            _startPosition = _currentUnitTransform.position;

            // The flight starts only if the bot can aim at the target; otherwise the base duration
            // is returned.
            if (bot.AimAtOpponent(_target))
            {
                _heightOffset = new Vector3(0, HeightOffset, 0);
                // Vertical gap between the start and the target's offset height. It is added
                // gradually over the arc, so a unit that started above the target finishes the arc
                // back at its starting height.
                _totalHeight = Mathf.Abs(_startPosition.y - (_target.position.y + HeightOffset)) * Vector3.up;
                _currentState = State.FlyIn;
                _currentUnitTransform.LookAt(_target, Vector3.up);
                _unitRight = _currentUnitTransform.right;

                _timer = 0;

                var distanceToTarget = Vector3.Distance(_startPosition, _target.position + _heightOffset);
                var halfCircleLength = Mathf.PI * Radius;
                var fullTrajectoryLength = distanceToTarget + halfCircleLength;

                _flyInTime = FlyInTime;
                // Example: a distance of 10 and Radius 1.5 give an arc of about 4.71 and a path of
                // about 14.71, so with FlyOutTime 1 the arc gets about 0.32 s and the return about
                // 0.68 s.
                _rotationTime = (halfCircleLength / fullTrajectoryLength) * FlyOutTime;
                _flyOutTime = FlyOutTime - _rotationTime;

                return float.PositiveInfinity;
            }

            return base.BeginInvoke(bot);
        }

        public override void Invoke(Bot bot)
        {
            _timer += ServerSide.Time.GameTime.DeltaTime;
            switch (_currentState)
            {
                case State.FlyIn:
                    var unitForward = _currentUnitTransform.forward;
                    _targetAttackPoint = _target.position + _heightOffset + (_unitRight * Offset) + (FrontOffset * unitForward);
                    // Lerp clamps t, so once _flyInTime has passed the unit rests on the attack
                    // point until the state changes.
                    _currentUnitTransform.position = Vector3.Lerp(_startPosition, _targetAttackPoint, _timer / _flyInTime);

                    if (_timer > _flyInTime)
                    {
                        _timer = 0;

                        var circleDir = _unitRight * Mathf.Sign(Offset);
                        // The centre lies Radius from the attack point, on the side given by the
                        // sign of Offset, so the unit begins the arc already on the circle.
                        _centerCircle = _targetAttackPoint - Radius * circleDir;
                        _returnPoint = _centerCircle;
                        // Next state: the attack pause if AttackTime is positive, otherwise the
                        // arc if Radius is positive, otherwise straight to the return flight.
                        _currentState = AttackTime > 0 ? State.Attack : (Radius > 0 ? State.Rotation : State.FlyOut);
                        _startAngle = Vector3.SignedAngle(circleDir, Vector3.right, Vector3.up);

                        Attack(bot);
                    }
                    break;
                case State.Attack:
                    if (_timer > AttackTime)
                    {
                        _timer = 0;
                        _currentState = Radius > 0 ? State.Rotation : State.FlyOut;
                    }
                    break;
                case State.Rotation:
                    var t = _timer / _rotationTime;
                    // The sweep covers 180 degrees in the direction given by the sign of Offset;
                    // Mathf.Lerp clamps the angle at the half turn.
                    var angle = Mathf.Lerp(_startAngle, _startAngle + (Mathf.Sign(Offset) * 180f), t);
                    var point = GetCirclePoint(_centerCircle, angle, Radius);
                    var pos = point + (_totalHeight * t);
                    _currentUnitTransform.position = pos;
                    if (_timer > _rotationTime)
                    {
                        _timer = 0;
                        _currentState = State.FlyOut;
                        // The return flight starts from the arc's last position.
                        _returnPoint = pos;
                    }
                    break;
                case State.FlyOut:
                    _currentUnitTransform.position = Vector3.Lerp(_returnPoint, _startPosition, _timer / _flyOutTime);
                    if (_timer > _flyOutTime)
                    {
                        bot.StopAction();
                        _timer = 0;
                    }
                    break;
                default:
                    break;
            }

            UpdateRotation(bot);
        }

        private void UpdateRotation(Bot bot)
        {
            // The unit always faces along the line from its start position to the target's offset
            // point, not along its flight path. Free orientation keeps only the yaw of that
            // direction.
            var targetRotation = Quaternion.LookRotation((_target.position + _heightOffset - _startPosition).normalized, Vector3.up);
            if (bot.OrientationMode == Client.Movement.OrientationType.Free)
            {
                _currentUnitTransform.rotation = Quaternion.Euler(0, targetRotation.eulerAngles.y, 0);
            }
            else
            {
                _currentUnitTransform.rotation = targetRotation;
            }
        }

        private void Attack(Bot bot)
        {
            bot.UpdateTargetRay();
            bot.CurrentUnit.ShowMuzzle(bot.CurrentGame);
            // A single attack on the cached opponent, fired when the fly-in ends.
            bot.Attack(_opponent, false, ServerData.BodyParts.general, null, false, false, 0);
        }

        public override void LastInvoke(Bot bot)
        {
            base.LastInvoke(bot);
            // Snaps the unit back to its start, so an interrupted flight still ends where it
            // began.
            _currentUnitTransform.position = _startPosition;
            bot.CurrentUnit.IsFiring = false;
        }

        private Vector3 GetCirclePoint(Vector3 center, float angle, float radius)
        {
            return center + new Vector3(Mathf.Cos(Mathf.Deg2Rad * angle), 0f, Mathf.Sin(Mathf.Deg2Rad * angle)) * radius;
        }

        public override void Break(Bot bot, BreakReason reason)
        {
            // Any break, whatever its reason, switches to the return-flight state.
            _currentState = State.FlyOut;
        }

        private enum State
        {
            FlyIn,
            Attack,
            Rotation,
            FlyOut
        }
    }
}
