/*
 * Draws a jagged line from an origin transform, through that transform's children in order, to a
 * target unit's chest, then hides itself after a set time. Init fixes both endpoints and places
 * each interior point by its share of the total path length, with random sideways jitter scaled by
 * an amplitude curve. Update adds game time each frame and deactivates the object once _duration
 * is passed. OnEnable and Init both reset the timer, so a reused instance starts a full run.
 */
using ServerSide.Time;
using UnityEngine;
    
namespace GamePlay
{
    [RequireComponent(typeof(LineRenderer))]
    public class ReturnDamageEffect : MonoBehaviour
    {

        [SerializeField] private float _duration;
        [SerializeField] private AnimationCurve _amplitude;
        [SerializeField] private int _pointsCount;
        [SerializeField] private Transform _originEffect;
        [SerializeField] private Transform _targetEffect;
        private LineRenderer _lineRenderer;
        private float _timer;

        private void Awake()
        {
            _lineRenderer = GetComponent<LineRenderer>();
        }

        private void OnEnable()
        {
            _timer = 0f;
        }
        
        public void Init(Transform origin, Unit target)
        {
            _timer = 0f;

            // Interior points plus two fixed endpoints: with _pointsCount 8 there are 10
            // positions, and indices 0 and 9 are the ends.
            _lineRenderer.positionCount = _pointsCount + 2;
            Vector3 firstPos = origin.position;
            Vector3 lastPos = target.FirstChest.position;

            _lineRenderer.SetPosition(0, firstPos);
            _lineRenderer.SetPosition(_pointsCount + 1, lastPos);

            // The total path length turns each section's end into a 0..1 fraction, which is
            // compared with the point fraction t.
            float distance = GetDistane(origin, lastPos);
            int currentPointIndex = 0;
            Vector3 prevPoint = firstPos;
            // The first section runs from the origin to its first child, or straight to the target
            // if there are no children.
            Vector3 nextPoint = GetNext(origin, ref currentPointIndex, lastPos);
            float sectionDistance = Vector3.Distance(prevPoint, nextPoint);
            float sectionDistanceAccum = sectionDistance;
            float sectionFrom = 0;
            for (var i = 1; i <= _pointsCount; i++)
            {
                // The values of t are evenly spaced strictly between 0 and 1: with _pointsCount 3
                // they are 0.25, 0.5 and 0.75.
                float t = (float) i / (_pointsCount + 1);
                float amplitude = _amplitude.Evaluate(t);
                float sectionTo = sectionDistanceAccum / distance;
                // Only one section is advanced per point. Vector3.Lerp clamps its factor, so if t
                // passes a short section, the point lands on that section's end.
                if (t > sectionTo)
                {
                    sectionFrom = sectionTo;
                    prevPoint = nextPoint;
                    nextPoint = GetNext(origin, ref currentPointIndex, lastPos);
                    sectionDistance = Vector3.Distance(prevPoint, nextPoint);
                    sectionDistanceAccum += sectionDistance;
                    sectionTo = sectionDistanceAccum / distance;
                }

                Vector3 pos = Vector3.Lerp(prevPoint, nextPoint, (t - sectionFrom) / (sectionTo - sectionFrom));
                // Each of the world Y and X axes gets its own uniform offset in ±amplitude. Z is
                // never jittered.
                pos += Vector3.up * Random.Range(-amplitude, amplitude)
                       + Vector3.left * Random.Range(-amplitude, amplitude);
                _lineRenderer.SetPosition(i, pos);
            }

            // The optional effects are placed at the unjittered endpoints.
            if (_originEffect != null)
                _originEffect.position = firstPos;
            if (_targetEffect != null)
                _targetEffect.position = lastPos;
        }

        /// <summary>
        /// Returns the child at index and then increments it. Once index reaches childCount, it
        /// returns end without incrementing, so later calls keep returning end.
        /// </summary>
        private Vector3 GetNext(Transform origin, ref int index, Vector3 end)
        {
            return index < origin.childCount ? origin.GetChild(index++).position : end;
        }

        /// <summary>
        /// Adds the segment lengths origin → child0 → … → end. For example, with the origin at 0,
        /// one child at 3 and end at 7 on one axis, the total is 3 + 4 = 7.
        /// </summary>
        private float GetDistane(Transform origin, Vector3 end)
        {
            Vector3 firstPos = origin.position;
            if (origin.childCount == 0)
                return Vector3.Distance(firstPos, end);

            float distance = 0;
            Vector3 prevPoint = origin.position;
            for (var i = 0; i < origin.childCount; i++)
            {
                Transform pointTransform = origin.GetChild(i);
                distance += Vector3.Distance(prevPoint, pointTransform.position);
                prevPoint = pointTransform.position;
            }

            distance += Vector3.Distance(prevPoint, end);
            return distance;
        }

        private void Update()
        {
            _timer += GameTime.DeltaTime;
            // The comparison is strict, so the object stays active through a frame where _timer
            // equals _duration exactly.
            if (_timer > _duration)
                gameObject.SetActive(false);
        }
    }
}
