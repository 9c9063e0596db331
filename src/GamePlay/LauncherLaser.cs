/*
 * On clients only, stretches a laser line along Z to where the player unit's target ray hits,
 * capped at 64 units when nothing is hit.
 */
namespace GamePlay
{
	using UnityEngine;
	using UnityEngine.Networking;
	using Yarx;

	public class LauncherLaser : MonoBehaviour
	{
		[SerializeField]
		private LineRenderer _lineRenderer;

		private CompositeDisposable _subscription;
		private Unit _unit;

		private void Update()
		{
			if (NetworkServer.active)
			{
				return;
			}

			if (_lineRenderer == null || _lineRenderer.positionCount < 2)
			{
				return;
			}

			var playerUnit = Unit.GetPlayerUnit();
			if (playerUnit == null)
			{
				return;
			}

			var maxDistanceLimit = 64f;

			// The Raycast return value is unused; a null collider in hit is what marks a miss and
			// keeps the 64 cap.
			Physics.Raycast(playerUnit.TargetRay, out var hit, maxDistanceLimit);
			if (hit.collider != null)
			{
				maxDistanceLimit = hit.distance;
			}

			// Only the second point is moved; point 0 keeps whatever position it was given in
			// setup.
			_lineRenderer.SetPosition(1, new Vector3(0f, 0f, maxDistanceLimit));
		}

		private void OnValidate()
		{
			// Filled in the editor when the field is left empty.
			if (_lineRenderer == null)
			{
				_lineRenderer = GetComponent<LineRenderer>();
			}
		}
	}
}
