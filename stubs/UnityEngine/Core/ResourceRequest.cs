// Stand-in for the engine's UnityEngine.ResourceRequest.
namespace UnityEngine
{
    /// <summary>
    /// Holds an asset fixed when the request is built, unlike Unity, which loads it asynchronously.
    /// </summary>
    public class ResourceRequest : AsyncOperation
    {
        private readonly Object _asset;

        internal ResourceRequest(Object asset)
        {
            _asset = asset;
        }

        public Object asset
        {
            get { return _asset; }
        }
    }
}
