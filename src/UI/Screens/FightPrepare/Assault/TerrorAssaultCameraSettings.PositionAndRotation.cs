/*
 * Adds serialized local position and rotation angles to the partial class.
 */
using UnityEngine;

namespace UI.Screens.FightPrepare.Assault
{
	public partial class TerrorAssaultCameraSettings
	{
		[SerializeField] private Vector3 _localPosition;
		[SerializeField] private Vector3 _localRotationAngles;
	}
}
