// Stand-in for the engine's UnityEngine.Networking.UploadHandler: the body a UnityWebRequest sends.
using System;

namespace UnityEngine.Networking
{
    public abstract class UploadHandler : IDisposable
    {
        internal byte[] _data;

        public byte[] data
        {
            get { return _data; }
        }

        public string contentType { get; set; }

        public void Dispose()
        {
        }
    }
}
