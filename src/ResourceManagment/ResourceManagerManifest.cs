using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Network;
using ServerData;
using ServerSide;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
#if FACEBOOK
using Facebook.Unity;
#endif
using Yarx;
using Debug = UnityEngine.Debug;
using System.IO;

namespace ResourceManagment
{
    internal class ResourceManagerManifest : ResourceManager
    {
        private HashSet<string> _assets = new HashSet<string>();

        public ResourceManagerManifest(MonoBehaviour monoBehaviour) : base(monoBehaviour)
        {
            var bundleNames = AssetsLoader.GetManifest().GetAllAssetBundles();
            foreach (var item in bundleNames)
            {
                _assets.Add(item);
            }
        }

        public override void LoadScene(string scene, LoadSceneMode mode, Action onCompleted)
        {
            AssetsLoader.LoadAssetBundle(scene.ToLower(), assetBundle => { _monoBehaviour.StartCoroutine(LoadSceneCoroutine(assetBundle, mode, onCompleted)); });
        }

        private IEnumerator LoadSceneCoroutine(AssetBundle assetBundle, LoadSceneMode mode, Action onCompleted)
        {
            if (assetBundle != null
                && assetBundle.GetAllScenePaths().Length > 0)
            {
                var firstSceneInBundle = System.IO.Path.GetFileNameWithoutExtension(assetBundle.GetAllScenePaths().First());
                SceneManagerUtils.SingleInstanceLoad(firstSceneInBundle, mode);
                yield return null;
                SceneManager.SetActiveScene(SceneManager.GetSceneByName(firstSceneInBundle));
            }

            onCompleted();
        }

        public override T Load<T>(string path)
        {
            string assetName = Path.GetFileNameWithoutExtension(path).ToLower();
            T asset = null;
            if (_assets.Contains(assetName))
            {
                asset = Load<T>(AssetsLoader.GetAssetBundle(assetName));
            }

            if (asset == null)
            {
                asset = base.Load<T>(path);
            }

            return asset;
        }

        public override void LoadAsync<T>(string path, System.Action<T> onSuccess, System.Action onError)
        {
            string assetName = Path.GetFileNameWithoutExtension(path).ToLower();
            if (!_assets.Contains(assetName))
            {
                base.LoadAsync(path, onSuccess, onError);
                return;
            }

            AssetsLoader.LoadAssetBundle(assetName, assetBundle =>
            {
                T asset = Load<T>(assetBundle);
                if (asset != null)
                {
                    onSuccess(asset);
                }
                else
                {
                    base.LoadAsync(path, onSuccess, onError);
                }
            });
        }

        private T Load<T>(AssetBundle assetBundle) where T : UnityEngine.Object
        {
            if (assetBundle != null
                && assetBundle.GetAllAssetNames().Length > 0)
            {
                var request = assetBundle.LoadAsset(assetBundle.GetAllAssetNames().First());
                return request as T;
            }

            return null;
        }

        public override void Preload(Dictionary<string, int> bundles, Action onCompleted)
        {
            _monoBehaviour.StartCoroutine(PreloadCoroutine(bundles, onCompleted));
        }

        protected override void OnLoadFight(Fight fight, Action callback)
        {
            Dictionary<string, int> bundles = new Dictionary<string, int>();
            var assets = ResourceUtils.GetAssets(fight.Data);
            foreach (var item in assets)
            {
                bundles[item] = 1;
            }

            UserInfo userInfo = UserInfo.GetUserInfo();
            if (userInfo != null && userInfo.Companion != null)
            {
                var bot = userInfo.Companion.ItemCompanion.Bot;
                
                string companionAsset = bot.Unit.PrefabPath;

                bundles[companionAsset] = 1;
            }

            _monoBehaviour.StartCoroutine(PreloadCoroutine(bundles, callback));
        }
        
        private IEnumerator PreloadCoroutine(Dictionary<string, int> bundles, Action onCompleted)
        {
            var preloadTime = Time.realtimeSinceStartup;
            int count = 0;
            int index = 0;
            foreach (var item in bundles)
            {
                var prefabPath = item.Key;
                var maxCount = item.Value;
                var asset = Path.GetFileName(prefabPath);

                var prefabName = Path.GetFileNameWithoutExtension(asset);

                if (_assets.Contains(prefabName.ToLower()))
                {
                    count++;
                    LoadAsync<GameObject>(prefabName, (prefab) =>
                    {
                        Register(prefab, maxCount);
                        index++;
                    }, () =>
                    {
                        index++;
                    });
                }
                else
                {
                    PrelaodAsset(prefabPath, maxCount);
                }
            }

            while (index < count)
            {
                yield return null;
            }
            
            Debug.Log(string.Format("Assets was loaded, duration {0}", Time.realtimeSinceStartup - preloadTime));
        
            preloadTime = Time.realtimeSinceStartup;
            PreloadSpawnableObjects();
            Debug.Log(string.Format("Spawnable was loaded, duration {0}", Time.realtimeSinceStartup - preloadTime));
            
            onCompleted();
        }

        public override void UnloadAll()
        {
            AssetsLoader.Clean();
            base.UnloadAll();
        }
    }
}
