// Stand-in for the engine's UnityEngine.Networking.DownloadHandlerBuffer: keeps the body in memory.
namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        private byte[] _data;

        protected override byte[] GetData()
        {
            return _data;
        }

        internal override void ReceiveBody(byte[] body)
        {
            _data = body;
        }
    }
}
