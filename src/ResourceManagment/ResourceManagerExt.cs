using Assets.Scripts.Common;
using ServerData;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
#if FACEBOOK
using Facebook.Unity;
#endif
using Yarx;
using Debug = UnityEngine.Debug;

namespace ResourceManagment
{
    public static class ResourceManagerExt
    {
        public static IResourceManager CreateResourceManager(this MonoBehaviour mono)
        {
            return new ResourceManagerManifest(mono);
        }

        /// <summary>
        /// Takes a full asset path as well, e.g. "Assets/Resources/Fx/Hit.prefab" loads "Fx/Hit".
        /// </summary>
        public static T LoadResource<T>(string path) where T : UnityEngine.Object
        {
            return Resources.Load<T>(Utils.GetResourcesPath(path));
        }
    }
}
