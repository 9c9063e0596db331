/*
 * At Start, enables only the camera container whose group matches the player unit's group id and
 * disables the rest. A player unit must already exist at that point.
 */
using UnityEngine;
using Network;
using System;

namespace GamePlay
{
	public class PvpCamerasContainer : MonoBehaviour
	{
		[Serializable]
		public class PvpCamera
		{
			public Groups Group;
			public GameObject CameraContainer;
		}

		public PvpCamera[] PvpCameras;

		private void Start()
		{
			var unitGroupId = Unit.GetPlayerUnit().GroupId;
			foreach (var pvpCamera in PvpCameras)
			{
				var isActive = (int)pvpCamera.Group == unitGroupId;
				pvpCamera.CameraContainer.SetActive(isActive);
			}
		}
	}
}
