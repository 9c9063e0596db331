/*
 * Loads one background model prefab at a time from its asset bundle, instantiates it and announces
 * the instance on CommandsStreams.Main. LoadAsync reuses the cached prefab when the path matches;
 * otherwise it discards the current model, stops any running load and starts a new one. The nested
 * factory holds the path, the prefab and the live instance, and loading a scene named ProxyScene
 * clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ResourceManagment;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UI.Screens.PsiCapsule
{
	public class BackgroundModelLoaderCore : MonoBehaviour
	{
		private Coroutine _loadAsyncCoroutine;

		private readonly LoadedModelFactory _loadedModelFactory = new LoadedModelFactory();

		private void Awake()
		{
			SceneManager.sceneLoaded += SceneManagerOnSceneLoaded;
		}

		private void OnDestroy()
		{
			SceneManager.sceneLoaded -= SceneManagerOnSceneLoaded;
		}

		private void SceneManagerOnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			if (scene.name != "ProxyScene") return;

			DestroyModel();
		}

		public void LoadAsync(string prefabPath)
		{
			// A repeat request for the same path only makes a fresh instance. If the prefab is
			// still loading, CreateInstance returns early and the pending load creates the
			// instance later.
			if (_loadedModelFactory.PrefabPath == prefabPath)
			{
				_loadedModelFactory.CreateInstance();
			}
			else
			{
				DestroyModel();
				if (_loadAsyncCoroutine != null)
				{
					StopCoroutine(_loadAsyncCoroutine);
				}
				LoadAsyncInternal(prefabPath);
			}
		}

		private void LoadAsyncInternal(string prefabPath)
		{
			_loadedModelFactory.PrefabPath = prefabPath;

			// The bundle is named after the prefab file, so "Models/Capsule.prefab" loads the
			// bundle "Capsule".
			var assetBundleName = Path.GetFileNameWithoutExtension(prefabPath);
			AssetsLoader.LoadAssetBundle(assetBundleName, assetBundle =>
			{
				// A newer request may have changed PrefabPath while this bundle was loading, so a
				// stale callback is dropped.
				if (_loadedModelFactory.PrefabPath != prefabPath) return;
				_loadAsyncCoroutine = StartCoroutine(LoadPrefabAsyncFromAssetBundles(assetBundle));
			});
		}

		private IEnumerator LoadPrefabAsyncFromAssetBundles(AssetBundle assetBundle)
		{
			var loadingOperation = assetBundle.LoadAssetAsync(assetBundle.GetAllAssetNames().First());
			yield return LoadAsyncCore(loadingOperation);

			_loadedModelFactory.SetPrefabAndCreateInstance(loadingOperation.asset as GameObject);
		}

		private IEnumerator LoadPrefabAsyncFromResources(string prefabPath)
		{
			var loadingOperation = Resources.LoadAsync(prefabPath);
			yield return LoadAsyncCore(loadingOperation);

			_loadedModelFactory.SetPrefabAndCreateInstance(loadingOperation.asset as GameObject);
		}

		private IEnumerator LoadAsyncCore(AsyncOperation loadingOperation)
		{
			while (!loadingOperation.isDone)
			{
				yield return null;
			}
		}

		private void DestroyModel()
		{
			_loadedModelFactory.Dispose();
			Resources.UnloadUnusedAssets();
		}

		private class LoadedModelFactory : IDisposable
		{
			public string PrefabPath;

			private GameObject _modelPrefab;
			private GameObject _modelInstance;

			public void SetPrefabAndCreateInstance(GameObject modelPrefab)
			{
				_modelPrefab = modelPrefab;
				CreateInstance();
			}

			public void CreateInstance()
			{
				if (_modelPrefab == null) return;

				// Each call replaces the previous instance, and subscribers receive the new
				// GameObject.
				if (_modelInstance != null)
				{
					UnityEngine.Object.Destroy(_modelInstance);
				}
				_modelInstance = UnityEngine.Object.Instantiate(_modelPrefab);

				CommandsStreams.Main.OnNext(BackgroundModelLoader.EVENT_ON_MODEL_INSTANCE_CREATED, _modelInstance);
			}

			public void Dispose()
			{
				// Clearing PrefabPath makes the next LoadAsync, even for the same path, start a
				// full reload.
				PrefabPath = string.Empty;
				if (_modelInstance != null)
				{
					UnityEngine.Object.Destroy(_modelInstance);
				}
				_modelInstance = null;
				_modelPrefab = null;
			}
		}
	}
}
