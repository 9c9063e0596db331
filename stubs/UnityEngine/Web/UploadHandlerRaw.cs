// Stand-in for the engine's UnityEngine.Networking.UploadHandlerRaw.
namespace UnityEngine.Networking
{
    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            _data = data;
        }
    }
}
