// Stand-in for the engine's UnityEngine.AssetBundleCreateRequest.
namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        private readonly AssetBundle _assetBundle;

        internal AssetBundleCreateRequest(AssetBundle assetBundle)
        {
            _assetBundle = assetBundle;
        }

        public AssetBundle assetBundle
        {
            get { return _assetBundle; }
        }
    }
}
