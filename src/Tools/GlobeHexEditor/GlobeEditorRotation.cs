/*
 * Turns the globe by dragging with the left mouse button. Mouse deltas add to an accumulated yaw
 * and pitch; yaw wraps and pitch is clamped before the globe's rotation is rebuilt from its
 * parent's.
 */
namespace Tools.GlobeHexEditor
{
	using UnityEngine;

	public class GlobeEditorRotation : MonoBehaviour
	{
		public const float MAX_VERTICAL_DEGREE = 89;
		
		[SerializeField]
		private GameObject _globe;

		private Vector2 _rotation = Vector2.zero;

		private void Update()
		{
			if (Input.GetMouseButton(0))
			{
				var inputDelta = GetInputDelta();

				UpdateRotation(inputDelta);
			}
		}

		private Vector2 GetInputDelta()
		{
			var inputDelta = new Vector2(-Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
			return inputDelta;
		}

		private void UpdateRotation(Vector2 rotation)
		{
			_rotation += rotation;
			_rotation = NormalizeRotation(_rotation);

			Rotate(_globe.transform, _rotation);
		}

		private void Rotate(Transform rotated, Vector2 rotation)
		{
			// Starting from the parent rotation makes the result absolute, so applying the same
			// angles twice does not add up.
			rotated.rotation = rotated.parent.rotation;
			rotated.Rotate(Vector3.up, rotation.x, Space.World);
			rotated.Rotate(Vector3.left, rotation.y, Space.World);
		}

		public static Vector2 NormalizeRotation(Vector2 rotation)
		{
			// Wraps yaw into [-180, 180): 190 becomes Repeat(370, 360) - 180 = -170.
			rotation.x = Mathf.Repeat(rotation.x + 180, 360) - 180;
			rotation.y = Mathf.Clamp(rotation.y, -MAX_VERTICAL_DEGREE, MAX_VERTICAL_DEGREE);

			return rotation;
		}
	}
}
