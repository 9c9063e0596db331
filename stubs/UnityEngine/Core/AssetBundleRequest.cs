// Stand-in for the engine's UnityEngine.AssetBundleRequest.
namespace UnityEngine
{
    public class AssetBundleRequest : AsyncOperation
    {
        private readonly Object[] _allAssets;

        /// <summary>
        /// Unlike Unity, allAssets has no public getter.
        /// </summary>
        internal AssetBundleRequest(Object[] allAssets)
        {
            _allAssets = allAssets;
        }

        public Object asset
        {
            get { return _allAssets.Length > 0 ? _allAssets[0] : null; }
        }
    }
}
