// Stand-in for the engine's UnityEngine.AssetBundle: no bundle can be read, so every load finds nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private AssetBundle()
        {
        }

        public static AssetBundle LoadFromFile(string path)
        {
            return null;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundleCreateRequest request = new AssetBundleCreateRequest(null);
            request.Complete();
            return request;
        }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            return null;
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles()
        {
            return new AssetBundle[0];
        }

        public string[] GetAllAssetNames()
        {
            return new string[0];
        }

        public string[] GetAllScenePaths()
        {
            return new string[0];
        }

        public Object LoadAsset(string name)
        {
            return null;
        }

        public Object LoadAsset(string name, Type type)
        {
            return null;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return null;
        }

        public AssetBundleRequest LoadAssetAsync(string name)
        {
            return LoadAssetAsync(name, typeof(Object));
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name)
        {
            return LoadAssetAsync(name, typeof(T));
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            AssetBundleRequest request = new AssetBundleRequest(new Object[0]);
            request.Complete();
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }
}
