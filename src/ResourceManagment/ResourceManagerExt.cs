using Assets.Scripts.Common;
using ServerData;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
#if FACEBOOK
using Facebook.Unity;
#endif
using Yarx;
using Debug = Tools.DebugUtils.Debug;

namespace ResourceManagment
{
    public static class ResourceManagerExt
    {
        public static IResourceManager CreateResourceManager(this MonoBehaviour mono)
        {
            return new ResourceManagerManifest(mono);
        }
    }
}
