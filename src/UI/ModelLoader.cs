/*
 * Base for components that load a prefab, either synchronously from Resources or asynchronously
 * from an asset bundle with a Resources fallback, and instantiate it as a child. LoadingPrefabPath
 * names the wanted load; DestroyModel clears it, and the coroutine compares it on completion so a
 * superseded result is discarded. A load requested while the object is inactive is remembered
 * through _isInProgress and started from OnEnable. After instantiation OnLoaded attaches the model
 * to the optional anchor.
 */
using Yarx;
using System.Collections;
using System.IO;
using System.Linq;
using Assets.Scripts.Common;
using ResourceManagment;
using UnityEngine;

namespace UI
{
	public abstract class ModelLoader: MonoBehaviour
	{
		public const string EVENT_MODEL_LOADED = "ModelLoader.EVENT_MODEL_LOADED";

		private Coroutine _loadingCoroutine;

		protected GameObject _loadedObject;

		[SerializeField]
		private Transform _anchor;

		protected string LoadingPrefabPath { get; private set; }

		protected Transform Anchor { get { return _anchor; } }

		/// <summary>
		/// True from a request until the coroutine ends; stays true if the object was inactive when
		/// the bundle arrived, so OnEnable retries.
		/// </summary>
		private bool _isInProgress;

		protected void AsyncLoad(string prefabPath)
		{
			DestroyModel();

			LoadingPrefabPath = Assets.Scripts.Common.Utils.GetFullResourcesPath(prefabPath);
			if (gameObject.activeInHierarchy)
			{
				if (_loadingCoroutine != null)
				{
					StopCoroutine(_loadingCoroutine);
				}

				AsyncLoadImpl(LoadingPrefabPath);
			}
			else
			{
				_isInProgress = true;
			}
		}

		protected void SyncLoad(string prefabPath)
		{
			DestroyModel();

			LoadingPrefabPath = Assets.Scripts.Common.Utils.GetFullResourcesPath(prefabPath);
			GameObject prefab = Resources.Load<GameObject>(Assets.Scripts.Common.Utils.GetResourcesPath(prefabPath));

			_loadedObject = Instantiate(prefab, transform, false);
			OnLoaded(_loadedObject);
		}

		protected virtual void OnDisable()
		{
			
		}

		protected virtual void OnEnable()
		{
			if (_isInProgress)
			{
				AsyncLoadImpl(LoadingPrefabPath);
			}
		}

		/// <summary>
		/// The argument is read before AsyncLoad's DestroyModel clears LoadingPrefabPath.
		/// </summary>
		protected void Resume()
		{
			if (_isInProgress)
			{
				AsyncLoad(LoadingPrefabPath);
			}
		}

		protected virtual void DestroyModel()
		{
			DestroyModel(true);
		}

		protected void DestroyModel(bool unloadUnusedAssets)
		{
			if (_anchor != null)
			{
				PositionConstraint constraint = Anchor.GetComponent<PositionConstraint>();
				if (constraint != null)
				{
					constraint.FollowObject = null;
				}
			}

			LoadingPrefabPath = null;

			if (_loadedObject != null)
			{
				Destroy(_loadedObject);
				_loadedObject = null;

				if (unloadUnusedAssets)
				{
					Resources.UnloadUnusedAssets();
				}
			}
		}

		private void AsyncLoadImpl(string prefabPath)
		{
			_isInProgress = true;
			string filename = Path.GetFileNameWithoutExtension(prefabPath);
			// The bundle is named by the file name without extension; if the object is inactive
			// when it arrives, no coroutine starts.
			AssetsLoader.LoadAssetBundle(filename, delegate(AssetBundle assetBundle)
			{
				if (gameObject.activeInHierarchy)
				{
					_loadingCoroutine = StartCoroutine(AsyncLoadCoroutine(assetBundle, prefabPath));
				}
			});
		}

		private IEnumerator AsyncLoadCoroutine(AssetBundle assetBundle, string prefabPath)
		{
			AsyncOperation asyncLoading;
			if (assetBundle != null)
			{
				// Only the bundle's first asset is loaded, whatever the prefab path says.
				asyncLoading = assetBundle.LoadAssetAsync(assetBundle.GetAllAssetNames().First());
			}
			else
			{
				asyncLoading = Resources.LoadAsync<GameObject>(Assets.Scripts.Common.Utils.GetResourcesPath(prefabPath));
			}

			while (!asyncLoading.isDone)
			{
				yield return null;
			}

			GameObject prefab = (GameObject)(assetBundle != null ? ((AssetBundleRequest)asyncLoading).asset : ((ResourceRequest)asyncLoading).asset);
			// A newer AsyncLoad or a DestroyModel changed LoadingPrefabPath, so this prefab is not
			// instantiated.
			if (LoadingPrefabPath != prefabPath)
			{
				Resources.UnloadUnusedAssets();
			}
			else
			{
				if (_loadedObject != null)
				{
					Destroy(_loadedObject);
				}

				_loadedObject = Instantiate(prefab, transform, false);
				OnLoaded(_loadedObject);
			}

			// The flag is cleared and the event sent even when the result was discarded.
			_isInProgress = false;
			CommandsStreams.Main.OnNext(EVENT_MODEL_LOADED);
		}

		protected virtual void OnLoaded(GameObject model)
		{
			SetAnchor(model);
		}
		
		protected virtual void SetAnchor(GameObject model)
		{
			if (Anchor == null)
			{
				return;
			}

			MeshRenderer[] renderers = model.GetComponentsInChildren<MeshRenderer>();
			foreach (MeshRenderer renderer in renderers)
			{
				// Probe lighting for every mesh is sampled at the anchor rather than at each
				// renderer.
				renderer.probeAnchor = Anchor;
			}

			PositionConstraint constraint = Anchor.GetComponent<PositionConstraint>();
			if (constraint != null)
			{
				constraint.FollowObject = model;
			}
		}
	}
}
