/*
 * Requests a psi capsule model through BackgroundModelLoader. When the next instance-created event
 * arrives, it parents the model under this object, gives the prefab path to its position holder
 * and invokes the callback.
 */
using System;
using ServerData;
using UnityEngine;

namespace UI.Screens.PsiCapsule
{
	public class PsiCapsuleModelLoader : MonoBehaviour
	{
		private Action<GameObject> _onLoaded;
		private string _prefabPath;
		private IDisposable _subscription;
		private bool _isLoadPending;

		private void Awake()
		{
			_subscription = CommandsStreams.Main.Subscribe<GameObject>(BackgroundModelLoader.EVENT_ON_MODEL_INSTANCE_CREATED, OnInstanceCreated);
		}

		private void OnDestroy()
		{
			Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscription);
		}

		public void Load(ServerData.PsiCapsule modelInfo, Action<GameObject> onLoaded)
		{
			_onLoaded = onLoaded;
			_prefabPath = modelInfo.Unit.PsiCapsulePrefab;
			_isLoadPending = true;
			BackgroundModelLoader.LoadAsync(_prefabPath);
		}

		private void OnInstanceCreated(GameObject model)
		{
			// Only the first event after Load is handled. Events that arrive with no request
			// pending are ignored.
			if (!_isLoadPending)
			{
				return;
			}
			_isLoadPending = false;

			// Passing false keeps the model's local transform values instead of its world
			// placement.
			model.transform.SetParent(transform, false);

			var positionHolder = model.GetComponent<HolographicModelPositionHolder>();
			if (positionHolder != null)
			{
				positionHolder.PrefabPath = _prefabPath;
			}

			if (_onLoaded != null)
			{
				_onLoaded(model);
			}
		}
	}
}
