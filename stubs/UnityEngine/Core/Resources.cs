// Stand-in for the engine's UnityEngine.Resources: finds only the placeholders put in with AddPlaceholder.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_placeholders = new Dictionary<string, Object>();

        // Stand-in only: makes an asset loadable under a path; a GameObject leaves the scene and becomes a prefab.
        public static void AddPlaceholder(string path, Object asset)
        {
            GameObject prefab = asset as GameObject;
            if (prefab != null)
            {
                prefab.MakeAsset();
            }
            s_placeholders[path] = asset;
        }

        internal static void RemovePlaceholders()
        {
            s_placeholders.Clear();
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset;
            if (path != null && s_placeholders.TryGetValue(path, out asset) && systemTypeInstance.IsInstanceOfType(asset))
            {
                return asset;
            }
            return null;
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> found = new List<Object>();
            string folder = path.TrimEnd('/');
            foreach (KeyValuePair<string, Object> pair in s_placeholders)
            {
                bool inFolder = folder.Length == 0 || pair.Key == folder || pair.Key.StartsWith(folder + "/", StringComparison.Ordinal);
                if (inFolder && systemTypeInstance.IsInstanceOfType(pair.Value))
                {
                    found.Add(pair.Value);
                }
            }
            return found.ToArray();
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            Object[] found = LoadAll(path, typeof(T));
            T[] result = new T[found.Length];
            for (int i = 0; i < found.Length; i++)
            {
                result[i] = (T)found[i];
            }
            return result;
        }

        public static ResourceRequest LoadAsync(string path)
        {
            return LoadAsync(path, typeof(Object));
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return LoadAsync(path, typeof(T));
        }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // Loads at once and hands back an already finished request, unlike Unity, which loads
            // in the background over later frames.
            ResourceRequest request = new ResourceRequest(Load(path, type));
            request.Complete();
            return request;
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            List<Object> found = new List<Object>();
            // Sees only placeholders and EngineLoop's scene objects with their components, while
            // Unity lists every loaded object, including assets and hidden objects.
            foreach (Object placeholder in s_placeholders.Values)
            {
                if (type.IsInstanceOfType(placeholder))
                {
                    found.Add(placeholder);
                }
            }
            foreach (GameObject go in EngineLoop.GameObjects)
            {
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                foreach (Component component in go._components)
                {
                    if (type.IsInstanceOfType(component))
                    {
                        found.Add(component);
                    }
                }
            }
            return found.ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            Object[] found = FindObjectsOfTypeAll(typeof(T));
            T[] result = new T[found.Length];
            for (int i = 0; i < found.Length; i++)
            {
                result[i] = (T)found[i];
            }
            return result;
        }

        /// <summary>
        /// Empty body: unlike Unity, the asset is not unloaded from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Finishes at once and frees nothing, unlike Unity, which unloads unused assets
            // asynchronously.
            AsyncOperation operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }
    }
}
