/*
 * Bullet trail drawn as a LineRenderer from the spawn position to the current end position.
 * InitTrail records the gradient's alpha key times as fixed fractions, and UpdateTrail places a
 * point at each of those fractions plus evenly spaced extra points by distance, merged in
 * ascending order so each alpha key falls on a real vertex.
 */
namespace GamePlay
{
	using System.Collections.Generic;
	using UnityEngine;

	public class LineTrailBullet : Bullet
	{
		private Vector3 _trailStartPosition;

		[SerializeField]
		private float _pointsPerMeter = 1;

		private LineRenderer _lineRenderer;
		private readonly List<float> _trailPoints = new List<float>();

		protected override void SetDisolve(float value)
		{
			// Fading also sets alpha at both ends of the line.
			base.SetDisolve(value);
			if (_lineRenderer != null)
			{
				var color = _lineRenderer.startColor;
				color.a = value;
				_lineRenderer.startColor = color;
				color = _lineRenderer.endColor;
				color.a = value;
				_lineRenderer.endColor = color;
			}
		}

		protected override void InitTrail()
		{
			_lineRenderer = GetComponent<LineRenderer>();
			if (_lineRenderer == null)
			{
				return;
			}

			_trailStartPosition = transform.position;
			_trailPoints.Clear();
			// One point per alpha key, all placed at the start until the first update.
			_lineRenderer.positionCount = _lineRenderer.colorGradient.alphaKeys.Length;
			for (var i = 0; i < _lineRenderer.colorGradient.alphaKeys.Length; i++)
			{
				_trailPoints.Add(_lineRenderer.colorGradient.alphaKeys[i].time);
				_lineRenderer.SetPosition(i, _trailStartPosition);
			}
		}

		public override void UpdateTrail(Vector3 endPosition)
		{
			if (_trailPoints != null && _lineRenderer != null)
			{
				var distance = Vector3.Distance(_trailStartPosition, endPosition);
				// Example: 2.4 m at 1 point per meter rounds to 2 extra points, at fractions 0 and
				// 0.5.
				var extraPointsCount = Mathf.RoundToInt(distance * _pointsPerMeter);

				var pointIndex = 0;
				var targetPointIndex = 0;
				_lineRenderer.positionCount = _trailPoints.Count + extraPointsCount;
				for (var i = 0; i < extraPointsCount; i++)
				{
					var percent = (float)i / extraPointsCount;
					// Key fractions below this one are written first so positions stay sorted
					// along the line.
					while (pointIndex < _trailPoints.Count && _trailPoints[pointIndex] < percent)
					{
						_lineRenderer.SetPosition(targetPointIndex++, Vector3.Lerp(_trailStartPosition, endPosition, _trailPoints[pointIndex++]));
					}
					_lineRenderer.SetPosition(targetPointIndex++, Vector3.Lerp(_trailStartPosition, endPosition, percent));
				}
				// Keys at or above the last extra fraction, such as 1.0, are appended at the end.
				while (pointIndex < _trailPoints.Count)
				{
					_lineRenderer.SetPosition(targetPointIndex++, Vector3.Lerp(_trailStartPosition, endPosition, _trailPoints[pointIndex++]));
				}
			}
		}
	}
}
