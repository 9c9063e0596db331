/*
 * Adds to the partial class an array for the camera frustum corners.
 */
using UnityEngine;

namespace UI.Screens.AnotherPlayerProfile
{
	public partial class CustomPhysicsRaycaster
	{
		private Vector3[] _cameraFrustumCorners;
	}
}
