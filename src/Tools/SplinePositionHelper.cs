/*
 * Places this object on a Bezier spline every Update, in edit mode as well, at the fraction
 * _amount between 0 and 1, facing along the spline's direction at that point.
 */
using UnityEngine;
using Assets.Scripts.Common;
using Network.Client.Movement;
using GamePlay.Bezier;

namespace Tools
{
	[ExecuteInEditMode]
	public class SplinePositionHelper : MonoBehaviour
	{
		[SerializeField]
		private BezierSpline _spline;

		[SerializeField]
		[Range(0, 1)]
		private float _amount;

		[SerializeField]
		private OrientationType _orientationType;

		public void Update()
		{
			if(_spline != null)
			{
				transform.position = _spline.GetPoint(_amount);
				transform.LookAt(transform.position + _spline.GetDirection(_amount));

				if(_orientationType == OrientationType.TwoAxis)
				{
					// For TwoAxis, the X and Z Euler angles pass through ChangeX and ChangeZ
					// before the rotation is rebuilt.
					Vector3 eulerAngles = transform.rotation.eulerAngles.ChangeX().ChangeZ();
					transform.rotation = Quaternion.Euler(eulerAngles);
				}
			}
		}
	}
}
