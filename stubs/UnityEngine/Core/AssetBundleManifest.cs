// Stand-in for the engine's UnityEngine.AssetBundleManifest: lists no bundles.
namespace UnityEngine
{
    public class AssetBundleManifest : Object
    {
        internal AssetBundleManifest()
        {
        }

        public string[] GetAllAssetBundles()
        {
            return new string[0];
        }

        public string[] GetAllDependencies(string assetBundleName)
        {
            return new string[0];
        }
    }
}
