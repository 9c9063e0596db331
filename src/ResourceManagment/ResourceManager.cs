using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Network;
using ServerData;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
#if FACEBOOK
using Facebook.Unity;
#endif
using Yarx;
using Yarx.Subjects;
using Debug = UnityEngine.Debug;

namespace ResourceManagment
{
    internal class ResourceManager : IResourceManager, IDisposable
    {
        public const string EVENT_LOAD = "ResourcesManager.load";
        public const string EVENT_LOAD_SCENE = "ResourcesManager.loadScene";
        public const string EVENT_LOAD_ASYNC = "ResourcesManager.loadAsync";
        public const string EVENT_LOAD_FIGHT = "ResourcesManager.loadFight";

        public const string SPAWNABLE_FOLDER = "Prefabs/Spawnable/";

        public const int SPAWNABLE_COUNT = 10;

        protected MonoBehaviour _monoBehaviour;

        protected CompositeDisposable _subscriptions;

        public ResourceManager(MonoBehaviour monoBehaviour)
        {
            _monoBehaviour = monoBehaviour;

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<string, Action<GameObject>>(EVENT_LOAD, OnLoad),
                CommandsStreams.Main.Subscribe<string, Action<GameObject>>(EVENT_LOAD_ASYNC, OnLoadAsync),
                CommandsStreams.Main.Subscribe<Fight, Action>(EVENT_LOAD_FIGHT, OnLoadFight),
                CommandsStreams.Main.Subscribe<string, LoadSceneMode, Action>(EVENT_LOAD_SCENE, LoadScene)
            };
        }

        public void Dispose()
        {
            UnloadAll();
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public static GameObject LoadSync(string path)
        {
            GameObject result = null;
            CommandsStreams.Main.OnNext<string, Action<GameObject>>(EVENT_LOAD, path, prefab => { result = prefab; });
            return result;
        }

        public static void LoadAsync(string path, Action<GameObject> callback)
        {
            CommandsStreams.Main.OnNext(EVENT_LOAD_ASYNC, path, callback);
        }

        private static IEnumerator LoadAsyncInternal(string path, Action<GameObject> callback)
        {
            var request = Resources.LoadAsync<GameObject>(Utils.GetResourcesPath(path));
            yield return request;
            callback(request.asset as GameObject);
        }

        private void OnLoad(string path, Action<GameObject> callback)
        {
            callback(Load(path));
        }

        private void OnLoadAsync(string path, Action<GameObject> callback)
        {
            LoadAsync(
                path,
                callback,
                () => { callback(null); });
        }

        protected virtual void OnLoadFight(Fight fight, Action callback)
        {
            callback();
        }

        public virtual void LoadScene(string scene, LoadSceneMode mode, Action onCompleted)
        {
            _monoBehaviour.StartCoroutine(LoadSceneCoroutine(scene, mode, onCompleted));
        }

        protected IEnumerator LoadSceneCoroutine(string sceneName, LoadSceneMode mode, Action onCompleted)
        {
            UI.SceneManagerUtils.SingleInstanceLoad(sceneName, mode);
            yield return null;
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));
            onCompleted();
        }

        public GameObject Load(string path)
        {
            return Load<GameObject>(path);
        }

        public virtual T Load<T>(string path) where T : UnityEngine.Object
        {
            return Resources.Load<T>(path);
        }

        public void LoadAsync(string path, Action<UnityEngine.Object> onSuccess, Action onError)
        {
            LoadAsync<UnityEngine.Object>(path, onSuccess, onError);
        }

        public virtual void LoadAsync<T>(string path, Action<T> onSuccess, Action onError) where T : UnityEngine.Object
        {
            var transform = Resources.Load<T>(Utils.GetResourcesPath(path));
            if (transform == null)
            {
                onError.Invoke();
                return;
            }

            onSuccess.Invoke(transform);
        }

        public virtual void UnloadAll()
        {
            Resources.UnloadUnusedAssets();
        }

        public virtual void Preload(Dictionary<string, int> bundles, Action onCompleted)
        {
            foreach (var bundle in bundles)
            {
                var startTime = Time.realtimeSinceStartup;
                
                PrelaodAsset(bundle.Key, bundle.Value);
                
                Debug.Log("Preload resource " + bundle.Key + " count " + bundle.Value + " durection " +
                          (Time.realtimeSinceStartup - startTime));
            }

            PreloadSpawnableObjects();
            onCompleted();
        }

        protected void PrelaodAsset(string name, int maxCount)
        {
            if (name.StartsWith("Assets/Resources/"))
            {
                Register(Resources.Load<GameObject>(Utils.GetResourcesPath(name)), maxCount);
            }
            else
            {
                Debug.LogWarning("Item path doesn't start with 'Assert/Resources' => " + name);
            }
        }

        protected void Register(GameObject prefab, int maxCount)
        {
            if (prefab != null && NetworkClient.active)
            {
                ClientPool.Register(prefab, maxCount);
            }
        }

        protected void PreloadSpawnableObjects()
        {
        }
    }
}
