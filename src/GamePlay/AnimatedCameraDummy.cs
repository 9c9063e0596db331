/*
 * Plays a camera animation on demand. StartAnimation stores a callback and fires the Animator's
 * Start trigger. When the animation raises the CameraArrived mecanim event, EventHandler invokes
 * that callback.
 */
using System;
using UI.Screens.Common;
using UnityEngine;

namespace GamePlay
{
	[RequireComponent(typeof(Animator))]	
	public class AnimatedCameraDummy : MonoBehaviour, IMecanimEventReceiver
	{
		[Tooltip("Animated Object")]
		[SerializeField]
		private Transform _cameraBone;
		public Transform CameraBone { get { return _cameraBone; } }

		private Animator _animator;

		private Action _cameraArrivedCallback;

		private const string MECANIM_EVENT_CAMERA_ARRIVED = "CameraArrived";

		private void Awake()
		{
			_animator = GetComponent<Animator>();
		}

		public void EventHandler(string mecanimParameter)
		{
			if (mecanimParameter == MECANIM_EVENT_CAMERA_ARRIVED)
			{
				_cameraArrivedCallback.SafeInvoke();
			}
		}

		/// <summary>
		/// A later call replaces the stored callback, and the earlier one is no longer invoked.
		/// </summary>
		public void StartAnimation(Action cameraArrivedCallback)
		{
			_cameraArrivedCallback = cameraArrivedCallback;
			_animator.SetTrigger("Start");
		}
	}
}
