/*
 * Drives the transform of a networked object from timestamped states received on command streams.
 * States addressed to this object's spawn id are kept newest first in a 20-slot buffer. On each
 * EVENT_UPDATE the transform moves toward a pose interpolated 0.2 seconds behind network time, a
 * pose extrapolated from the newest state, or the newest state itself. On the server, rewind and
 * restore commands move the object to a past pose and back when CanRollback is set.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using Network;
using UnityEngine;
using UnityEngine.Assertions;
using Utils = Assets.Scripts.Common.Utils;

namespace GamePlay.Sync
{
    public partial class SmoothTransform : MonoBehaviour
    {
        /// <summary>
        /// Pose saved by a rewind and put back by the matching restore. Only one pose is held, so a
        /// second rewind before a restore replaces it with the rewound pose.
        /// </summary>
        private Vector3 _currentPosition;

        public const string EVENT_UPDATE = "SmoothTransform.update";
        
        public enum EProxySimulationType
        {
            PrefferInterpolation,
            ForceExtrapolation,
            RawData
        }

        /// <summary>
        /// PrefferInterpolation tries interpolation first and then extrapolation,
        /// ForceExtrapolation uses only extrapolation, and RawData snaps to the newest state. The
        /// first two also fall back to the newest state when their estimates are unavailable.
        /// </summary>
        public SmoothTransform.EProxySimulationType SimulationType;
        
        public bool CanRollback { get; set; }

        /// <summary>
        /// Looks up the spawn id once and caches it. uint.MinValue marks the cache as empty, so
        /// OnEnable clearing it forces a fresh lookup.
        /// </summary>
        private uint NetId {
            get {
                if (_netId != uint.MinValue) {
                    return _netId;
                }

                return _netId = GetComponent<ISpawnable>().GetSpawnNetId();
            }
        }

        /// <summary>
        /// Interpolation runs this many seconds behind network time, and extrapolation stops once
        /// the newest state is older than the max interval.
        /// </summary>
        private const float MinProxyStatesTimeInterval = 0.2f;
        private const float MaxProxyStatesTimeInterval = 0.5f;

        public const float SMOOTHING_FACTOR = 0.95f;

        /// <summary>
        /// Index 0 holds the newest state; only the first _proxyStateCount entries are treated as
        /// valid.
        /// </summary>
        private TransformState[] _proxyStates = new TransformState[20];
        private int _proxyStateCount;

        /// <summary>
        /// Network time of the previous update. It is zero after Reset, so the first update after
        /// enabling only records the time.
        /// </summary>
        private float _lastUpdateTime;

        private Quaternion _currentRotation;
        private Yarx.CompositeDisposable _subscriptions;
        private uint _netId;

        private void OnEnable() {
            Reset();
            _subscriptions = new Yarx.CompositeDisposable {
                CommandsStreams.Main.Subscribe<uint, TransformState>("StateManager.sendTransform", OnSendTransform),
                CommandsStreams.Server.Subscribe<uint, TransformState>("StateManager.rewindTransform", OnRewindTransform),
                CommandsStreams.Server.Subscribe<uint>("StateManager.restoreState", OnRestoreState),
                CommandsStreams.Server.Subscribe("StateManager.getState", OnGetState),
                CommandsStreams.Main.Subscribe(EVENT_UPDATE, OnUpdate),
            };
            _netId = uint.MinValue;
        }

        private void OnDisable() {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnSendTransform(uint networkId, TransformState state) {
            if (networkId != NetId) {
                return;
            }
            AddState(state);
        }

        /// <summary>
        /// Stores the live pose before jumping to the rewound state, so OnRestoreState can put it
        /// back.
        /// </summary>
        private void OnRewindTransform(uint networkId, TransformState state) {
            if (!CanRollback || networkId != NetId) {
                return;
            }
            _currentPosition = transform.position;
            _currentRotation = transform.rotation;
            transform.SetPositionAndRotation(state.Position, state.Rotation);
        }

        private void OnRestoreState(uint networkId) {
            if (!CanRollback || networkId != NetId) {
                return;
            }
            transform.SetPositionAndRotation(_currentPosition, _currentRotation);
        }

        private void OnUpdate() {
            UpdateCustom(StateManager.NetworkTime);
        }

        private void OnGetState() {
            // The timestamp is 0 here; the state goes out on the server stream tagged with this
            // object's layer and id.
            var state = new TransformState(0.0f, transform.position, transform.rotation);
            CommandsStreams.Server.OnNext("StateManager.sendTransform", gameObject.layer, NetId, state);
        }

        public void Reset() {
            _proxyStateCount = 0;
            _lastUpdateTime = 0;
        }

        /// <summary>
        /// Shifts every entry one slot older, which drops the oldest of the 20, then puts the new
        /// state at index 0.
        /// </summary>
        void AddState(TransformState state) {
            // shift the buffer sideways, removing the first state
            for (int i = _proxyStates.Length - 1; i >= 1; i--) {
                _proxyStates[i] = _proxyStates[i - 1];
            }

            // add the newest one
            _proxyStates[0] = state;

            // initialize velocity to zero
            state.Velocity = Vector3.zero;

            // calc velocity after adding it
            if (_proxyStates.Length > 1) {
                // Velocity is the position change from the previous newest state divided by the
                // timestamp gap. For example, moving 1 unit in 0.1 seconds gives 10 units per
                // second. A gap of zero or less leaves velocity at zero.
                float deltaTime = (float) (state.Timestamp - _proxyStates[1].Timestamp);
                if (deltaTime > float.Epsilon) {
                    state.Velocity = (state.Position - _proxyStates[1].Position) / deltaTime;
                }
            }

            _proxyStateCount = Mathf.Min(_proxyStateCount + 1, _proxyStates.Length);
        }

        // helper function to handle Proxy 'interpolation'
        protected bool CalcInterpolation(double timeNow,
                                        ref Vector3 retPosition, ref Quaternion retRotation, ref Vector3 retVelocity) {
            // 'server time' is behind by 'interpolation time'
            double serverTime = timeNow - MinProxyStatesTimeInterval;

            if (_proxyStateCount == 0 && _proxyStates[0].Timestamp <= serverTime) {
                return false;
            }

            // find the two closest client states between timestamp
            for (int i = 0; i < _proxyStateCount; i++) {
                // Walks from newest to oldest and stops at the first state at or before
                // serverTime, pairing it with the next newer state; if none is old enough, it uses
                // the oldest. Example: states at 10.0 and 9.9 with timeNow 10.15 give serverTime
                // 9.95, so the walk stops at 9.9 with t = 0.1 and t2 = 0.5, halfway between them.
                if (_proxyStates[i].Timestamp <= serverTime || // found the two position that surround timestamp
                    i == _proxyStateCount
                    - 1) // couldn't find a match. use last state
                {
                    TransformState state0 = _proxyStates[Mathf.Max(i - 1, 0)];
                    TransformState state1 = _proxyStates[i];

                    // smooth movement in any case
                    double t = state0.Timestamp - state1.Timestamp; // can be epsilon
                    float t2 = 0;
                    // When the newest state is already older than serverTime, both picks are the
                    // same state, t is 0 and t2 stays 0, so that state is returned as is.
                    if (t > 0.0001) {
                        t2 = (float) ((serverTime - state1.Timestamp) / t);
                    }

                    // Vector3.Lerp and Quaternion.Lerp clamp t2 to the range 0 to 1, so a
                    // serverTime older than every state yields the oldest state rather than a
                    // point beyond it.
                    retPosition = state1.Position == state0.Position ? state1.Position : Vector3.Lerp(state1.Position, state0.Position, t2);
                    retRotation = state1.Rotation == state0.Rotation ? state1.Rotation : Quaternion.Lerp(state1.Rotation, state0.Rotation, t2);

                    // velocity can be stored. avoids calculating it later
                    retVelocity = _proxyStates[i].Velocity;

                    return true;
                }
            }

            return false;
        }

        // helper function to handle Proxy extrapolation
        protected bool CalcExtrapolation(double timeNow,
                                        ref Vector3 retPosition, ref Quaternion retRotation, ref Vector3 retVelocity) {
            if (_proxyStateCount == 0) {
                return false;
            }

            TransformState late = _proxyStates[0];
            double diff = timeNow - late.Timestamp;

            // Example: a newest state at 10.0 and a timeNow of 10.3 give a diff of 0.3, under the
            // limit, and t = 0.1. The position is advanced by 0.1 seconds of stored velocity while
            // the rotation is held.
            double maxExtrapolationTime = MaxProxyStatesTimeInterval;
            if (diff < maxExtrapolationTime) {
                double t = timeNow - MinProxyStatesTimeInterval - late.Timestamp; // extrapolate starting from state[0] or [1]

                retVelocity = late.Velocity;
                retRotation = late.Rotation;
                retPosition = late.Position + (late.Velocity * (float) t);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both estimates are computed on every update. The method returns true when a previous
        /// update time existed.
        /// </summary>
        private bool UpdateCustom(float timeNow) {
            bool canAccessOldPosition = false;
            if (_lastUpdateTime > 0.01f) {
                Vector3 interpolatedPosition = default(Vector3);
                Quaternion interpolatedRotation = default(Quaternion);
                Vector3 interpolatedVelocity = default(Vector3);
                bool hasInterpolationPosition = CalcInterpolation(
                    timeNow,
                    ref interpolatedPosition, ref interpolatedRotation, ref interpolatedVelocity
                );
                Vector3 extrapolatedPosition = default(Vector3);
                Quaternion extrapolatedRotation = default(Quaternion);
                Vector3 extrapolatedVelocity = default(Vector3);
                bool hasExtrapolationPosition = CalcExtrapolation(
                    timeNow,
                    ref extrapolatedPosition, ref extrapolatedRotation, ref extrapolatedVelocity
                );

                // Slerp with a factor of 0.95 moves most of the way toward the target on each
                // update instead of snapping, so the transform trails the estimate slightly.
                if (SimulationType == EProxySimulationType.PrefferInterpolation && hasInterpolationPosition) {
                    transform.SetPositionAndRotation(Vector3.Slerp(transform.position, interpolatedPosition, SMOOTHING_FACTOR),
                                                     Quaternion.Slerp(transform.rotation, interpolatedRotation, SMOOTHING_FACTOR));
                } else if (SimulationType != EProxySimulationType.RawData && hasExtrapolationPosition) {
                    transform.SetPositionAndRotation(Vector3.Slerp(transform.position, extrapolatedPosition, SMOOTHING_FACTOR),
                                                     Quaternion.Slerp(transform.rotation, extrapolatedRotation, SMOOTHING_FACTOR));
                } else if (_proxyStateCount > 0) {
                    var lastProxyState = _proxyStates[0];
                    transform.SetPositionAndRotation(lastProxyState.Position, lastProxyState.Rotation);
                }

                canAccessOldPosition = true;
            }

            _lastUpdateTime = timeNow;
            return canAccessOldPosition;
        }
    }
}
