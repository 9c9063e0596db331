/*
 * Draws a jagged chain line from the owner unit's aiming bone through each target's chest, in the
 * order the targets are listed, and hides itself after _duration seconds. Init builds one position
 * tracker and one effect handle per unit, with the owner at index 0. Entry i of _unitPositions
 * always pairs with entry i of _unitEffects. LateUpdate polls the trackers and rebuilds the line
 * only when some unit moved past its tolerance. OnDisable empties both lists so that a pooled
 * instance can be initialised again.
 */
using System.Collections.Generic;
using Network;
using ServerSide.Time;
using UnityEngine;

namespace GamePlay
{
    [RequireComponent(typeof(LineRenderer))]
    public partial class ChainAttackEffect : MonoBehaviour
    {
        /// <summary>
        /// Holds the full point list shared by every LineRenderer. It is sized in Init from the
        /// number of targets.
        /// </summary>
        private Vector3[] _positions;

        [SerializeField]
        private float _duration;

        [SerializeField]
        private AnimationCurve _amplitude;

        /// <summary>
        /// Sets how many jittered intermediate points are placed between each pair of consecutive
        /// units in the chain.
        /// </summary>
        [SerializeField]
        private int _pointsPerSegmentCount;

        [SerializeField]
        private Transform _originEffect;

        [SerializeField]
        private Transform _targetEffect;

        /// <summary>
        /// Includes inactive children, so every layered renderer receives the same points.
        /// </summary>
        private LineRenderer[] _lineRenderers;

        private float _timer;

        private bool _initialized;

        private readonly List<IUnitPosition> _unitPositions = new List<IUnitPosition>();

        private readonly List<IUnitEffect> _unitEffects = new List<IUnitEffect>();

        private void Awake()
        {
            _lineRenderers = this.GetComponentsInChildren<LineRenderer>(true);
        }

        private void OnEnable()
        {
            _timer = 0.0f;
        }

        /// <summary>
        /// Init only appends to these lists, so without this clear a reused instance would keep the
        /// trackers from its previous attack.
        /// </summary>
        private void OnDisable()
        {
            _unitPositions.Clear();
            _unitEffects.Clear();
            _initialized = false;
        }

        /// <summary>
        /// The owner has to be added first, because UpdateLineRenderer treats index 0 as the start
        /// of the chain.
        /// </summary>
        public void Init(ChainAttackData data)
        {
            var ownerUnitPosition = new OwnerUnitPosition(data.OwnerId);
            ownerUnitPosition.UpdatePosition();
            _unitPositions.Add(ownerUnitPosition);

            var ownerUnitEffect = new OwnerUnitEffect(_originEffect);
            ownerUnitEffect.UpdateEffect(ownerUnitPosition.Position);
            _unitEffects.Add(ownerUnitEffect);

            for (int i = 0, count = data.PlayerIds.Count; i < count; i++)
            {
                var targetUnitPosition = new TargetUnitPosition(_amplitude, _pointsPerSegmentCount, data.PlayerIds[i]);
                targetUnitPosition.UpdatePosition();
                _unitPositions.Add(targetUnitPosition);

                var targetUnitEffect = new TargetUnitEffect(_targetEffect);
                targetUnitEffect.UpdateEffect(targetUnitPosition.Position);
                // The target effect is turned toward the owner only here, once; later frames move
                // it but do not re-aim it.
                targetUnitEffect.LookAt(ownerUnitPosition.Position);
                _unitEffects.Add(targetUnitEffect);
            }

            _timer = 0.0f;

            // Recalculate positions count
            var positionsCount = _pointsPerSegmentCount * data.PlayerIds.Count + data.PlayerIds.Count + 1;
            _positions = new Vector3[positionsCount];
            for (int i = 0, count = _lineRenderers.Length; i < count; i++)
            {
                _lineRenderers[i].positionCount = positionsCount;
            }

            // The line is drawn right away so that it is correct on the frame it appears, before
            // LateUpdate runs.
            UpdateLineRenderer();
            _initialized = true;
        }

        private void LateUpdate()
        {
            if (!_initialized)
            {
                return;
            }

            _timer += GameTime.DeltaTime;
            // Deactivating triggers OnDisable, which resets the state for pool reuse.
            if (_timer > _duration)
            {
                gameObject.SetActive(false);
                return;
            }

            bool changed = false;
            for (int i = 0, count = _unitPositions.Count; i < count; i++)
            {
                var unitPosition = _unitPositions[i];
                var updated = unitPosition.UpdatePosition();
                if (updated)
                {
                    _unitEffects[i].UpdateEffect(unitPosition.Position);
                }

                // The non-short-circuit |= makes sure every tracker is updated, even after one of
                // them has already reported a change.
                changed |= updated;
            }

            if (!changed)
            {
                return;
            }

            UpdateLineRenderer();
        }

        /// <summary>
        /// Each segment runs from the previous unit's point to the next one's. Between them go
        /// _pointsPerSegmentCount lerped points, each pushed sideways by that target's stored
        /// offsets. The target's own point comes after them.
        /// </summary>
        private void UpdateLineRenderer()
        {
            var originPosition = _unitPositions[0].Position;
            var endPosition = _unitPositions[_unitPositions.Count - 1].Position;

            var lastPoint = originPosition;
            var currentPointIndex = 1;
            _positions[0] = originPosition;
            _positions[_positions.Length - 1] = endPosition;

            for (int i = 1, length = _unitPositions.Count; i < length; i++)
            {
                var unitPosition = _unitPositions[i];
                var worldPos = unitPosition.Position;
                var offsets = unitPosition.Offsets;

                // This rotation turns forward onto the segment direction, so the rotated up and
                // left axes used below lie across the segment.
                var rot = Quaternion.FromToRotation(Vector3.forward, worldPos - lastPoint);

                for (int j = 1; j <= _pointsPerSegmentCount; j++)
                {
                    // For example, with 3 points per segment t takes the values 0.25, 0.5 and
                    // 0.75, which never coincide with the endpoints.
                    var t = j / (_pointsPerSegmentCount + 1.0f);
                    var splinePos = Vector3.Lerp(lastPoint, worldPos, t);
                    var offset = offsets[j - 1];

                    splinePos += rot * Vector3.up * offset.x + rot * Vector3.left * offset.y;
                    _positions[currentPointIndex] = splinePos;
                    currentPointIndex++;
                }

                _positions[currentPointIndex] = worldPos;
                currentPointIndex++;

                lastPoint = worldPos;
            }

            for (int i = 0, length = _lineRenderers.Length; i < length; i++)
            {
                _lineRenderers[i].SetPositions(_positions);
            }
        }

        private abstract partial class UnitPosition : IUnitPosition
        {
            /// <summary>
            /// The unit is looked up once at construction. If that lookup fails, UpdatePosition
            /// always returns false and Position keeps its default value.
            /// </summary>
            private readonly Unit _unit;
            private readonly float _sqrTolerance;

            protected UnitPosition(string unitId, float tolerance = 0.1f)
            {
                // The tolerance is stored squared so that the comparison can use sqrMagnitude
                // without a square root. The default of 0.1 becomes 0.01.
                _sqrTolerance = tolerance * tolerance;
                _unit = Unit.GetUnit(unitId);
            }

            public Vector3 Position { get; private set; }

            protected abstract Vector3 GetPosition(Unit unit);

            public Vector2[] Offsets { get; protected set; }

            public bool UpdatePosition()
            {
                if (_unit == null)
                {
                    return false;
                }

                var position = GetPosition(_unit);
                // Movements of 0.1 units or less are ignored, which avoids redrawing the line when
                // a unit only jitters slightly.
                if ((position - Position).sqrMagnitude <= _sqrTolerance)
                {
                    return false;
                }

                Position = position;
                return true;
            }
        }

        private sealed class TargetUnitPosition : UnitPosition
        {
            public TargetUnitPosition(AnimationCurve amplitudeEvaluator, int pointsCount, string unitId) : base(unitId)
            {
                // The offsets are rolled once, so the shape of the jagged line stays fixed for the
                // effect's lifetime and only stretches as units move.
                Offsets = new Vector2[pointsCount];
                for (int i = 0; i < pointsCount; i++)
                {
                    // This uses the same t as the lerp in UpdateLineRenderer. The amplitude curve
                    // therefore sets the jitter size at each point along a segment; for example, a
                    // curve that is 0 at both ends keeps the line tight near each unit.
                    var t = (i + 1.0f) / (pointsCount + 1.0f);
                    var bounds = amplitudeEvaluator.Evaluate(t);

                    Offsets[i] = new Vector2(Random.Range(-bounds, bounds), Random.Range(-bounds, bounds));
                }
            }

            protected override Vector3 GetPosition(Unit unit)
            {
                return unit.Chest.position;
            }
        }

        private sealed class OwnerUnitPosition : UnitPosition
        {
            /// <summary>
            /// Offsets is never set here. This is harmless because UpdateLineRenderer reads offsets
            /// only from index 1 onward.
            /// </summary>
            public OwnerUnitPosition(string unitId) : base(unitId) { }

            protected override Vector3 GetPosition(Unit unit)
            {
                return unit.GetAimingBonePosition();
            }
        }

        private sealed class TargetUnitEffect : IUnitEffect
        {
            private readonly GameObject _effectInstance;

            public TargetUnitEffect(Transform targetEffect)
            {
                if (targetEffect != null)
                {
                    // The effect is taken from SharedPool. When no prefab is assigned, the
                    // instance stays null and every call becomes a no-op.
                    _effectInstance = SharedPool.Instance.GetEffect(targetEffect.gameObject);
                }
            }

            public void UpdateEffect(Vector3 position)
            {
                if (_effectInstance != null)
                {
                    _effectInstance.transform.position = position;
                }
            }

            public void LookAt(Vector3 target)
            {
                if (_effectInstance != null)
                {
                    _effectInstance.transform.LookAt(target);
                }
            }
        }

        private sealed class OwnerUnitEffect : IUnitEffect
        {
            /// <summary>
            /// Unlike the target effect, the serialized transform itself is moved, so the owner
            /// effect uses no separate instance.
            /// </summary>
            private readonly Transform _originEffect;

            public OwnerUnitEffect(Transform originEffect)
            {
                _originEffect = originEffect;
            }

            public void UpdateEffect(Vector3 position)
            {
                if (_originEffect != null)
                {
                    _originEffect.position = position;
                }
            }

            public void LookAt(Vector3 target)
            {
                if (_originEffect != null)
                {
                    _originEffect.transform.LookAt(target);
                }
            }
        }

        private partial interface IUnitPosition
        {
            Vector3 Position { get; }

            Vector2[] Offsets { get; }

            /// <summary>
            /// Returns true only when Position actually changed; the caller uses this to skip
            /// redrawing.
            /// </summary>
            bool UpdatePosition();
        }
    }
}
