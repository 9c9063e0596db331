/*
 * Shows a base-scene location only while it matches the last activated scene type and no blur is
 * on. Both event handlers recompute the same condition from the latest value of each.
 */
using System;
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;

namespace BaseScene
{
	public class BaseLocation : MonoBehaviour
	{
		public const string EVENT_ACTIVATE_LOCATION = "BaseLocation.eventActivateLocation";
		public const string EVENT_BASE_LOCATION_ENABLE = "BaseLocation.eventBaseLocationEnable";

		[SerializeField] private UI.BottomConroller.BaseSceneType _type;
		private CompositeDisposable _subscriptions;
		/// <summary>
		/// Holds the enum's default value until the first activation event arrives.
		/// </summary>
		private UI.BottomConroller.BaseSceneType _activeScene;
		private bool _isBlurEnabled;

		private void Awake()
		{
			// Subscribing in Awake and disposing in OnDestroy keeps the handlers alive while the
			// object is inactive. This is required because these handlers are what turn the object
			// back on.
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<UI.BottomConroller.BaseSceneType>(EVENT_ACTIVATE_LOCATION, OnActivateLocation),
				CommandsStreams.Main.Subscribe<bool>("BlurScreenController.eventOnStateChanged", OnBlurStateChanged),
			};
		}

		private void OnEnable()
		{
			CommandsStreams.Main.OnNext(EVENT_BASE_LOCATION_ENABLE);
		}

		private void OnBlurStateChanged(bool isBlurEnabled)
		{
			_isBlurEnabled = isBlurEnabled;
			gameObject.SetActive(_type == _activeScene && !isBlurEnabled);
		}

		private void OnDestroy()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void OnActivateLocation(UI.BottomConroller.BaseSceneType baseSceneType)
		{
			_activeScene = baseSceneType;
			gameObject.SetActive(_type == _activeScene && !_isBlurEnabled);
		}
	}
}
