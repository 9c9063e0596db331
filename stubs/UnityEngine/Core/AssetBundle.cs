// Stand-in for the engine's UnityEngine.AssetBundle: a bundle read from memory holds no assets; a manifest bundle's bytes
// are its manifest's plain form, a scene bundle's its scenes' paths.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly byte[] _binary;

        private AssetBundle(byte[] binary)
        {
            _binary = binary;
        }

        public static AssetBundle LoadFromFile(string path)
        {
            // Always null here, as if loading failed; Unity loads the bundle from the file and
            // gives null only on failure.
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
            return binary == null ? null : new AssetBundle(binary);
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles()
        {
            // Empty here, even after LoadFromMemory; Unity lists every bundle currently loaded.
            return new AssetBundle[0];
        }

        public string[] GetAllAssetNames()
        {
            return new string[0];
        }

        // A scene bundle's bytes list its scenes' paths, one a line.
        public string[] GetAllScenePaths()
        {
            return Array.FindAll(System.Text.Encoding.UTF8.GetString(_binary).Split('\n'), line => line.EndsWith(".unity"));
        }

        public Object LoadAsset(string name)
        {
            return null;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return typeof(T) == typeof(AssetBundleManifest) ? (T)(Object)new AssetBundleManifest(System.Text.Encoding.UTF8.GetString(_binary)) : null;
        }

        public AssetBundleRequest LoadAssetAsync(string name)
        {
            return LoadAssetAsync(name, typeof(Object));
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
