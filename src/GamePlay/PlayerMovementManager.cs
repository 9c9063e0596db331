/*
 * Describes a horizontal arc around an anchor that units move along, and converts between angles,
 * normalized amounts, arc distances and world positions on it. The anchor-to-target vector gives
 * both the radius and the zero-angle direction, and most methods clamp angles to plus or minus the
 * angle range. Instances are found through the main command stream: each live one answers an
 * instance request by passing itself to the callback, and the static Get methods collect the
 * replies. It also holds the runout splines for the player and the ally.
 */
using GamePlay.Bezier;
using Network;
using Network.Client.Movement;
using System;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace GamePlay
{
    [Serializable]
    public partial class PlayerMovementManager : MonoBehaviour
    {
        private const string EVENT_GET_INSTANCE = "PlayerCameraSettings.GetInstance";
        [SerializeField] private Transform _anchor;
        [SerializeField] private Transform _target;
        /// <summary>
        /// Half-width of the arc in degrees. IsValid requires it to be above zero, and the amount
        /// conversions divide by it.
        /// </summary>
        [SerializeField] [Range(0, 90)] private float _angleRange;
        [SerializeField] private RunoutSplines _leftSpline;
        [SerializeField] private RunoutSplines _rightSpline;
        [SerializeField] private Groups _group;

        private CompositeDisposable _subscriptions;
        private static PlayerMovementManager _instance;
        private int _splineIndex;

        public float AngleRange { get { return _angleRange; } }

        /// <summary>
        /// The centre of the arc the units move on.
        /// </summary>
        public Transform GetAnchor()
        {
            return _anchor;
        }

        public static PlayerMovementManager Get()
        {
            // GetInstance stores each reply in the static field and warns when a second one
            // arrives. The field is read and then cleared, so the next call starts empty. The
            // result is the last responder, or null.
            CommandsStreams.Main.OnNext(EVENT_GET_INSTANCE, (Action<PlayerMovementManager>)GetInstance);
            PlayerMovementManager result = _instance;
            _instance = null;
            return result;
        }

        /// <summary>
        /// The instance that moves the given group's units, or null when there is none.
        /// </summary>
        public static PlayerMovementManager Get(Groups group)
        {
            PlayerMovementManager result = null;
            // Keeps the last reply whose group matches.
            CommandsStreams.Main.OnNext(EVENT_GET_INSTANCE, (Action<PlayerMovementManager>)(instance =>
            {
                if (instance._group == group)
                {
                    result = instance;
                }
            }));
            return result;
        }

        public void Awake()
        {
            // Subscribes in Awake, which Unity runs before any Start, so lookups made from Start
            // methods can find this instance.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<Action<PlayerMovementManager>>(
                    EVENT_GET_INSTANCE,
                    new Callback<Action<PlayerMovementManager>>(OnGetInstance))
            };
        }

        public void OnDestroy()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private static void GetInstance(PlayerMovementManager instance)
        {
            if (_instance != null)
            {
                Debug.LogWarning("There is more than one instance of 'PlayerCameraSettings' component.", instance);
            }
            _instance = instance;
        }

        private void OnGetInstance(Action<PlayerMovementManager> callback)
        {
            callback(this);
        }

        public Vector3 GetAnchorPosition()
        {
            return _anchor.position;
        }

        public Vector3 GetPosition(float angle)
        {
            Vector3 direction = _target.position - _anchor.position;
            angle = Mathf.Clamp(angle, -_angleRange, _angleRange);
            // Turns the anchor-to-target vector about world up by the clamped angle, which gives a
            // point on the circle.
            return _anchor.position + Quaternion.AngleAxis(angle, Vector3.up) * (direction);
        }


        public Vector3 GetPositionByNormalizedValue(float amount)
        {
            var angle = amount * _angleRange;
            return GetPosition(angle);
        }

        public float GetAngleByPoint(Vector3 position)
        {
            Vector3 direction = _target.position - _anchor.position;
            Vector3 mapPointDirection = position - _anchor.position;
            // Points beyond the arc clamp to its nearest end.
            var angle = Vector3.SignedAngle(direction, mapPointDirection, Vector3.up);
            return Mathf.Clamp(angle, -_angleRange, _angleRange);
        }

        public float GetNormalizedByDistance(float distance)
        {
            // Distance divided by radius gives radians, which are converted to degrees and divided
            // by the range. With radius 10 and range 30, a distance of 2.618 gives 15 degrees,
            // which is 0.5.
            return Mathf.Clamp((distance * Mathf.Rad2Deg) / GetRadius() / AngleRange, -1, 1);
        }


        public PositionResult GetPosition(float angle, Vector3 unitForward, float deltaAngle)
        {
            // The sign is +1 when moving toward negative angles, and -1 when moving the other way
            // or not moving.
            float sign = deltaAngle < 0 ? 1 : -1;
            var prevAngle = angle;

            angle = Clamp(angle + deltaAngle);
            // The delta is recomputed after clamping, so a move past an arc end is cut short. With
            // range 30, angle 28 and delta 5, the angle becomes 30 and the delta 2. IsMoving is
            // false once nothing remains.
            deltaAngle = angle - prevAngle;

            var result = MoveToPosition(angle, unitForward, sign);
            result.IsMoving = !Mathf.Approximately(deltaAngle, 0);
            result.DeltaAnlge = deltaAngle;

            return result;
        }

        public PositionResult MoveToPosition(float angle, Vector3 unitForward, float sign)
        {
            var rotation = Quaternion.AngleAxis(angle, Vector3.up);

            var localDirection = rotation * GetDirection();
            var localOffset = rotation * (Quaternion.LookRotation(localDirection) * (sign * Vector3.right));
            // The orientation is 1 minus the positive part of the cosine between the unit's
            // forward and the side vector, times the sign. It is 0 when the unit already faces
            // along that vector, and 1 when it faces across or away.
            var orientation = Vector3.Dot(unitForward.normalized, localOffset.normalized);
            orientation = 1 - Mathf.Max(0, orientation);
            orientation = sign * orientation;

            // The angle is not clamped here, unlike the other GetPosition overloads.
            var position = _anchor.position + localDirection;

            return new PositionResult()
            {
                Position = position,
                Angle = angle,
                Orientation = orientation
            };
        }

        private Vector3 GetDirection()
        {
            return (_target.position - _anchor.position);
        }

        private float GetRadius()
        {
            return (_target.position - _anchor.position).magnitude;
        }

        /// <summary>
        /// The rotation at the middle of the arc.
        /// </summary>
        public Quaternion GetRotation()
        {
            return GetRotation(0f);
        }

        public Quaternion GetRotation(float angle)
        {
            Vector3 direction = _anchor.position - _target.position;
            // Looks from the target back toward the anchor, turned by the clamped angle.
            return Quaternion.LookRotation(Quaternion.AngleAxis(Clamp(angle), Vector3.up) * direction);
        }

        public float NormalizeAngle(float angle)
        {
            // Maps -range..range to 0..1: -range gives 0, 0 gives 0.5 and +range gives 1.
            return Mathf.Clamp01((angle / _angleRange + 1) / 2);
        }

        public float GetLength()
        {
            // Arc length is the full angle in radians times the radius. Range 30 and radius 10
            // give 60 degrees, about 1.047 rad, so about 10.47.
            return 2 * _angleRange * GetRadius() / Mathf.Rad2Deg;
        }

        public float GetDeltaAngle(float delta)
        {
            // Turns an arc distance into degrees. Radius 10 and delta 1 give about 5.73 degrees.
            return delta * Mathf.Rad2Deg / GetRadius();
        }

        public float AmountByAngle(float angle)
        {
            return angle / _angleRange;
        }

        public float Align(float value)
        {
            // Converts the angle to an amount, snaps it with AcceptMoveData.Align, and converts it
            // back to an angle.
            return AngleByAmount(AcceptMoveData.Align(AmountByAngle(value)));
        }

        public float AngleByAmount(float amount)
        {
            return amount * _angleRange;
        }

        public float Clamp(float angle)
        {
            return Mathf.Clamp(angle, -_angleRange, _angleRange);
        }

        public BezierSpline GetSpline(bool isAlly = false)
        {
            return isAlly ? GetSpline().AllySpline : GetSpline().PlayerSpline;
        }

        private RunoutSplines GetSpline()
        {
            return _leftSpline;
        }

        public bool IsValid()
        {
            // Requires both runout sets to have both splines assigned.
            return _anchor != null && _target != null && _angleRange > 0 && _leftSpline.IsValid() && _rightSpline.IsValid();
        }
    }
}
