/*
 * Holds a camera pose and field of view and applies them to a given camera. In the editor, the
 * pose is also previewed on an assigned camera.
 */
using UnityEngine;

namespace UI.Screens.FightPrepare.Assault
{
	public partial class TerrorAssaultCameraSettings : MonoBehaviour
	{
		[SerializeField] private Camera _camera;
		[SerializeField] private float _fov = 25f;

		public TerrorAssaultCameraSettings()
		{
			// By default the camera is turned 180 degrees around Y.
			_localRotationAngles = new Vector3(0f, 180f, 0f);
		}

		public void ApplyTo(Camera camera)
		{
			camera.transform.localPosition = _localPosition;
			camera.transform.localRotation = Quaternion.Euler(_localRotationAngles);
			camera.fieldOfView = _fov;
		}
		
		/// <summary>
		/// Unity calls this when inspector values change, so edits show at once on _camera if one
		/// is assigned.
		/// </summary>
		private void OnValidate()
		{
			if (_camera == null)
				return;
			
			ApplyTo(_camera);
		}
	}
}
