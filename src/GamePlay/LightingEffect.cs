/*
 * Draws a jagged lightning line from an origin transform to a target unit's chest for a set
 * duration, then deactivates itself. Init picks one random sideways offset per inner point, scaled
 * by the amplitude curve, and each LateUpdate recomputes positions so the bolt follows moving
 * ends. The path runs through the origin's children in order, and inner points are spread evenly
 * by length along that polyline.
 */
namespace GamePlay
{
	using UnityEngine;

	[RequireComponent(typeof(LineRenderer))]
	public class LightingEffect : MonoBehaviour
	{
		[SerializeField]
		private float _duration;

		[SerializeField]
		private AnimationCurve _amplitude;

		[SerializeField]
		private int _pointsCount;

		[SerializeField]
		private Transform _originEffect;

		[SerializeField]
		private Transform _targetEffect;

		private LineRenderer _lineRenderer;
		/// <summary>
		/// Elapsed game time since Init or enable; reset in both.
		/// </summary>
		private float _timer;
		/// <summary>
		/// One offset per inner point, fixed for the bolt's life so it does not flicker.
		/// </summary>
		private Vector2[] _offsets;
		private Transform _origin;
		private Transform _target;

		private void Awake()
		{
			_lineRenderer = GetComponent<LineRenderer>();
		}

		private void OnEnable()
		{
			_timer = 0;
		}

		public void Init(Transform origin, Unit target)
		{
			_timer = 0;
			_origin = origin;
			// The bolt ends at the target unit's FirstChest transform.
			_target = target.FirstChest;
			SetupEffect();
			UpdatePositions(_origin, _target);
		}

		private void LateUpdate()
		{
			_timer += ServerSide.Time.GameTime.DeltaTime;
			if (_timer > _duration)
			{
				gameObject.SetActive(false);
				
				return;
			}

			UpdatePositions(_origin, _target);
		}

		private void SetupEffect()
		{
			// Two extra positions hold the unoffset start and end.
			var length = _pointsCount + 2;
			_lineRenderer.positionCount = length;
			_offsets = new Vector2[_pointsCount];

			for (var i = 1; i <= _pointsCount; i++)
			{
				// Example: _pointsCount 3 gives percents 0.25, 0.5 and 0.75; the ends at 0 and 1
				// get no offset.
				var percent = (float)i / (_pointsCount + 1);
				var amplitude = _amplitude.Evaluate(percent);
				_offsets[i - 1] = new Vector2(Random.Range(-amplitude, amplitude), Random.Range(-amplitude, amplitude));
			}
		}

		private void UpdatePositions(Transform origin, Transform target)
		{
			var startPos = origin.position;
			var endPos = target.position;
			// Offsets are rotated by this so they lie across the straight origin-to-target
			// direction.
			var rotation = Quaternion.FromToRotation(Vector3.forward, endPos - startPos);

			_lineRenderer.SetPosition(0, startPos);
			_lineRenderer.SetPosition(_pointsCount + 1, endPos);

			// Total length of the path through the origin's children, used to turn lengths into
			// fractions.
			var distance = GetDistance(origin, endPos);
			
			var originIndex = 0;
			var start = startPos;
			var end = GetNext(origin, ref originIndex, endPos);
			var segment = Vector3.Distance(start, end);
			var totalLength = segment;
			var prevPercent = 0f;

			for (var i = 1; i <= _pointsCount; i++)
			{
				var percent = (float)i / (_pointsCount + 1);
				var curPercent = totalLength / distance;
				// When the point's fraction passes the end of the current segment, advance to the
				// next segment before interpolating.
				if (percent > curPercent)
				{
					prevPercent = curPercent;
					start = end;
					end = GetNext(origin, ref originIndex, endPos);
					segment = Vector3.Distance(start, end);
					totalLength += segment;
					curPercent = totalLength / distance;
				}
				// Example: total 10, first segment 4 (curPercent 0.4), second 6 (curPercent 1.0);
				// a point at 0.5 gets t = 0.1 / 0.6, about 0.17, into the second segment.
				var pos = Vector3.Lerp(start, end, (percent - prevPercent) / (curPercent - prevPercent));
				var offset = _offsets[i - 1];
				pos += rotation * (Vector3.up * offset.x + Vector3.left * offset.y);
				_lineRenderer.SetPosition(i, pos);
			}

			if (_originEffect != null)
			{
				_originEffect.position = startPos;
			}

			if (_targetEffect != null)
			{
				_targetEffect.position = endPos;
			}
		}

		private Vector3 GetNext(Transform origin, ref int index, Vector3 end)
		{
			// Yields child positions in order, then the end once children run out; index only
			// advances while children remain.
			return index < origin.childCount ? origin.GetChild(index++).position : end;
		}

		private float GetDistance(Transform origin, Vector3 end)
		{
			var start = origin.position;
			if (origin.childCount == 0)
			{
				return Vector3.Distance(start, end);
			}

			var distance = 0f;
			var prevPos = origin.position;
			for (var i = 0; i < origin.childCount; i++)
			{
				var child = origin.GetChild(i);
				distance += Vector3.Distance(prevPos, child.position);
				prevPos = child.position;
			}
			distance += Vector3.Distance(prevPos, end);

			return distance;
		}
	}
}
