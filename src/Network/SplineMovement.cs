/*
 * Moves a unit's chain of bones along Bezier splines between map slots, so that the body follows
 * its head. Server movement start and end events for this unit switch it on or off, set the move
 * amount and build the spline from the current slot to the next. Each change is passed through
 * RemoteCall to the SplineMovementNetwork RPCs. Every LateUpdate it fetches the movement context
 * once, pushes that context's amount while active, accumulates the distance moved and places each
 * bone along the current spline and older ones. It then blends the bones before the start index
 * between their previous pose and the spline pose.
 */
using System.Collections.Generic;
using Network.Client.Movement;
using Assets.Scripts.Common;
using GamePlay.Bezier;
using ServerSide;
using ServerSide.Time;
using UnityEngine;
using UnityEngine.Networking;
using Yarx;

namespace Network
{
    [RequireComponent(typeof(Unit))]
    public class SplineMovement : RemoteBehaviour<SplineMovementNetwork>
    {
        [SerializeField]
        private float _offset = 1.4f;
        [SerializeField]
        private Transform _root;
        [SerializeField]
        private Transform[] _bones;
        [SerializeField]
        private int _startIndex = 1;

        [SerializeField]
        private float _frequency = 10;
        [SerializeField]
        private float _amplitude = 0.5f;

        [SerializeField]
        [Range(0f, 1f)]
        private float _animationThreshold = 0.5f;
        [SerializeField]
        [Range(0f, 1f)]
        private float _deathThreshold = 0.9f;
        /// <summary>
        /// Fraction of the bone count used by GetStartIndex; OnEnable sets it to
        /// _animationThreshold and OnDead sets it to _deathThreshold.
        /// </summary>
        private float _threshold;

        /// <summary>
        /// Spacing along local X between each bone and the next, one entry fewer than there are
        /// bones.
        /// </summary>
        private readonly List<float> _distances = new List<float>();
        /// <summary>
        /// Splines the chain has travelled, newest first; GetSplineIndex inserts copies at the
        /// front, and UpdateBones walks toward the end for trailing bones.
        /// </summary>
        private readonly List<SplineMovementData> _splines = new List<SplineMovementData>();

        private readonly List<BoneData> _bonesData = new List<BoneData>();

        private bool _isActive = true;
        private float _timer;
        private const float BLEND_TIME = .5f;

        private Vector3 _position = Vector3.zero;
        /// <summary>
        /// World distance the unit has moved since it was enabled; it sets the phase of the
        /// side-to-side wiggle.
        /// </summary>
        private float _distance;

        private MovementContext _movementContext;
        SplineMovementData _currentSpline;
        private float _amount;
        private Vector3 _moveOffset = Vector3.zero;

        private Unit _unit;

        private bool _initialized;

        private NetworkIdentity _networkIdentity;

        private CompositeDisposable _subscriptions;

        /// <summary>
        /// Shared sample buffer that InitSpline fills for each new spline, which is why the history
        /// keeps copies.
        /// </summary>
        private SplineSample[] _splineSamples = new SplineSample[SplineMovementData.SAMPLES_COUNT + 1];

        private class BoneData
        {
            public BoneData(Transform bone, Quaternion rotation, Vector3 offset)
            {
                Bone = bone;
                LocalRotation = rotation;
                Offset = offset;
            }

            public Transform Bone { get; private set; }
            public Quaternion LocalRotation { get; private set; }
            public Vector3 Offset { get; private set; }

            public SplineMovementData Spline { get; set; }
            public float Amount { get; set; }
            public Vector3 Position { get; set; }
            public Quaternion Rotation { get; set; }
        }

        // ReSharper disable once UnusedMember.Global
        // used by animation
        public void MechanimEventHandler(string mecanimParameter)
        {
        }

        public void Start()
        {
            _position = transform.position;
            _networkIdentity = GetComponent<NetworkIdentity>();

            for (var i = 0; i < _bones.Length - 1; i++)
            {
                // Only the X difference is measured, so Y and Z offsets between bones add no
                // spacing.
                _distances.Add(Mathf.Abs(_bones[i].localPosition.x - _bones[i + 1].localPosition.x));
            }
            foreach (Transform bone in _bones)
            {
                Vector3 localPosition = bone.localPosition;
                // The offset later added to each spline point is the bone's local position with X
                // zeroed and Y set to _offset.
                localPosition = localPosition.ChangeY(_offset).ChangeX(0);
                _bonesData.Add(new BoneData(bone, bone.localRotation, localPosition));
            }
            _unit = GetComponent<Unit>();

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Server.Subscribe<Unit, MovementContext>("movementController.StartMovement", OnStartMovement),
                CommandsStreams.Server.Subscribe<Unit, MovementContext>("movementController.EndMovement", OnStopMovement),
            };
        }

        /// <summary>
        /// Resets travel state so a re-enabled unit starts a fresh chain; Initialize runs again on
        /// the next LateUpdate, and any OnDead threshold is undone.
        /// </summary>
        public void OnEnable()
        {
            _distance = 0;
            _amount = 0;
            _initialized = false;
            _splines.Clear();
            _currentSpline = null;

            _threshold = _animationThreshold;
        }

        public void OnDisable()
        {
            _movementContext = null;
        }

        public void OnDestroy()
        {    
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public Transform GetRoot()
        {
            int index = GetStartIndex();
            return _bones[index];
        }

        public void OnStartMovement(Unit unit, MovementContext context)
        {
            if (unit != null && unit == _unit)
            {
                SetActive(true, context);
            }
        }

        public void OnStopMovement(Unit unit, MovementContext context)
        {
            if (unit != null && unit == _unit)
            {
                SetActive(false, context);
            }
        }

        /// <summary>
        /// The context's spline is taken first, but when activating with both slots, EnableMove
        /// replaces it with one rebuilt from the slots.
        /// </summary>
        private void SetActive(bool active, MovementContext context)
        {
            if (context != null)
            {
                UpdateAmount(context.Amount);
                _currentSpline = context.Spline;
            }
            ChangeActive(active);
            if (_isActive)
            {
                if (context != null)
                    EnableMove(context.CurrentSlot, context.NextSlot);
            }
            else
            {
                DisableMove();
            }
        }

        /// <summary>
        /// Reversing mid-blend flips the remaining time so the blend weight carries on from where
        /// it was: with 0.2 s left of turning off (weight 0.4), turning on sets 0.3 s, which gives
        /// weight 1 - 0.6 = 0.4.
        /// </summary>
        private void ChangeActive(bool active)
        {
            if (_isActive != active)
            {
                _isActive = active;
                _timer = BLEND_TIME - _timer;
            }
        }

        public void EnableMove(MapPoint.SlotData currentSlot, MapPoint.SlotData nextSlot)
        {
            if(currentSlot == null || nextSlot == null) return;
            InitSpline(currentSlot, nextSlot);
            // Slot point ids and indexes are cast to byte, so only values 0 to 255 arrive
            // unchanged.
            RemoteCall(()=> GetNetwork().CallRpcEnableMove((byte)currentSlot.Point.Id, (byte)currentSlot.Index, (byte)nextSlot.Point.Id, (byte)nextSlot.Index));
        }

        public void DisableMove()
        {
            RemoteCall(()=>GetNetwork().CallRpcDisableMove(), ()=>ChangeActive(false));
        }

        public void UpdateAmount(float amount)
        {
            _amount = amount;
            RemoteCall(()=> GetNetwork().CallRpcUpdateAmount(amount));
        }

        private void InitSpline(MapPoint.SlotData currentSlot, MapPoint.SlotData nextSlot)
        {
            ChangeActive(true);

            if (currentSlot == null || nextSlot == null) return;
            BezierSpline spline = currentSlot.Point.GetSpline(nextSlot.Point);
            if(spline == null) return;
            // The end control points are set on a clone of the spline math, pinned to the two
            // slots' world positions.
            BezierSplineMath math = spline.GetMath().BuildClone();
            math.SetControlPoint(0, currentSlot.Transform.position);
            math.SetControlPoint(math.ControlPointCount - 1, nextSlot.Transform.position);
            _currentSpline = new SplineMovementData(math, _splineSamples);
        }

        public void LateUpdate()
        {
            UpdateBones();
        }

        public void UpdateBones()
        {
            if (!_initialized)
            {
                Initialize();
            }
            if (_movementContext != null && _isActive)
            {
                UpdateAmount(_movementContext.Amount);
            }

            _distance += Vector3.Distance(_position, transform.position);
            _position = transform.position;
            var startIndex = GetStartIndex();
            UpdateBones(startIndex);
            Blend(startIndex);

            if (_timer > 0)
            {
                _timer = Mathf.Max(0f, _timer - GameTime.DeltaTime);
            }
        }

        private void Initialize()
        {
            _position = transform.position;

            _initialized = true;
            // Asks the server stream for this unit's movement context; the callback stores it so
            // later frames can read its amount.
            CommandsStreams.Server.OnNext<Unit, System.Action<MovementContext>>("movementController.getContext",
                _unit, context =>
                {
                    _movementContext = context;
                });
            foreach (BoneData data in _bonesData)
            {
                data.Spline = null;
                data.Position = Vector3.zero;
            }
        }

        public void OnDead()
        {
            _threshold = _deathThreshold;
            _timer = 0;
        }

        private int GetStartIndex()
        {
            // With 10 bones, a 0.5 threshold gives index 5 and the 0.9 death threshold gives 9;
            // the clamp keeps the result inside the bone list.
            return Mathf.Clamp((int)(_bonesData.Count * _threshold),
                            0, _bonesData.Count - 1);
        }

        /// <summary>
        /// Walks from the head bone back, taking away each bone's spacing as a fraction of the
        /// current spline's length. When the amount would drop below zero, it moves to the next
        /// older spline and carries the leftover distance. With length 10, amount 0.15 and spacing
        /// 2, the leftover is 2 - 1.5 = 0.5, so on an older spline of length 5 the next bone sits
        /// at 1 - 0.1 = 0.9.
        /// </summary>
        private void UpdateBones(int start)
        {
            int currentIndex = GetSplineIndex(_currentSpline);
            if (currentIndex < 0 && _splines.Count == 0) return;
            float amount = _amount;

            // in case some weird circumstance, running this code while
            // _splines.Count == 0 should no longer happen, but
            // just in case...
            float currentDistance = _distance;
            SplineMovementData spline = currentIndex < 0 ? null : _splines[currentIndex];
            float currentSplineLength = spline == null ? 0 : spline.GetLength();

            for (int i = 0; i < _bonesData.Count; i++)
            {
                // The start bone's displacement becomes _moveOffset, which Blend adds to the
                // earlier bones' previous positions.
                Vector3 difference = UpdateBone(i, spline, amount, currentDistance);
                if (i == start)
                {
                    _moveOffset = difference;
                }

                if (i >= _distances.Count) break;
                // Each bone's wiggle distance trails the one before by its spacing, so the wave
                // travels down the chain.
                currentDistance -= _distances[i];
                float pointAmount = _distances[i] / currentSplineLength;
                if (amount - pointAmount < 0 && spline != null)
                {
                    // If there is no older spline, the remaining bones are left where they were
                    // this frame.
                    if (currentIndex < _splines.Count - 1)
                    {
                        currentIndex++;
                        float pointDistance = _distances[i] - amount * currentSplineLength;
                        spline = _splines[currentIndex];
                        currentSplineLength = spline.GetLength();
                        amount = 1 - pointDistance / currentSplineLength;
                    }
                    else
                        break;
                }
                else
                {
                    amount = amount - pointAmount;
                }
            }
        }

        /// <summary>
        /// Finds the spline by its math object reference; when it is not in the history, a copy
        /// goes to the front so later buffer refills can't change it. A null spline gives -1.
        /// </summary>
        private int GetSplineIndex(SplineMovementData spline)
        {
            int currentIndex = -1;
            for (var i = 0; i < _splines.Count; i++)
            {
                if (spline == null || spline.Spline != _splines[i].Spline) continue;
                currentIndex = i;
                break;
            }
            if (currentIndex == -1 && spline != null)
            {
                _splines.Insert(0, spline.Copy());
                currentIndex = 0;
            }
            return currentIndex;
        }

        /// <summary>
        /// A null spline makes the bone reuse the spline and amount it last stored; otherwise those
        /// are stored for later frames. The pose before moving is saved for Blend.
        /// </summary>
        private Vector3 UpdateBone(int index, SplineMovementData spline, float amount, float distance)
        {
            BoneData data = _bonesData[index];
            if (spline == null)
            {
                spline = data.Spline;
                amount = data.Amount;
            }
            else
            {
                data.Spline = spline;
                data.Amount = amount;
            }

            Transform bone = data.Bone;
            data.Position = bone.position;
            data.Rotation = bone.rotation;
            Vector3 previousPosition = bone.position;
            Vector3 point = spline.GetPosition(amount) + data.Offset;
            Vector3 target = point + spline.GetDirection(amount);
            bone.position = point;
            Vector3 lookDirection = (target - point);
            Quaternion look = lookDirection.sqrMagnitude < Mathf.Epsilon
                                ? Quaternion.identity
                                : Quaternion.LookRotation(lookDirection);
            bone.position += look * GetShift(distance, index);

            if (index > 0)
            {
                // rotate the bone around the position of the previous one
                target = _bonesData[index - 1].Bone.position;
            }
            Rotate(data, target);
            return bone.position - previousPosition;
        }

        /// <summary>
        /// Takes the sine of distance times _frequency times pi and scales it by _amplitude and by
        /// index / _startIndex capped at 1. With the defaults, distance 0.05 gives sin(0.5 pi) = 1,
        /// so bone 0 shifts 0 and bones from index 1 shift 0.5.
        /// </summary>
        private Vector3 GetShift(float amount, int index)
        {
            float value = amount * _frequency * Mathf.PI;
            value = Mathf.Sin(value);
            value *= _amplitude * Mathf.Clamp01((float)index / _startIndex);
            return new Vector3(value, 0, 0);
        }

        private void Rotate(BoneData data, Vector3 target)
        {
            Transform bone = data.Bone;
            bone.LookAt(target);
            // fix rotation for original bone model, that has transform rotation "Y: -90"
            bone.localRotation = bone.localRotation * (Quaternion.AngleAxis(-90, Vector3.up) * data.LocalRotation);
        }

        /// <summary>
        /// Runs only while inactive or while the blend timer is counting. The weight toward the
        /// spline pose is timer / BLEND_TIME when turning off and 1 minus that when turning on.
        /// Just after turning off, the bones start at the spline pose and reach their previous pose
        /// plus _moveOffset after 0.5 s.
        /// </summary>
        private void Blend(int start)
        {
            if (!_isActive || _timer > 0)
            {
                var amount = _timer / BLEND_TIME;
                if (_isActive)
                {
                    amount = 1 - amount;
                }
                for (var i = 0; i < start; i++)
                {
                    BoneData data = _bonesData[i];
                    Transform bone = data.Bone;
                    bone.position = Vector3.Lerp(data.Position + _moveOffset, bone.position, amount);
                    bone.rotation = Quaternion.Lerp(data.Rotation, bone.rotation, amount);
                }
            }
        }
    }
}
