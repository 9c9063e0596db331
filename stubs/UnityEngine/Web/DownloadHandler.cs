// Stand-in for the engine's UnityEngine.Networking.DownloadHandler: receives the body of a UnityWebRequest.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public abstract class DownloadHandler : IDisposable
    {
        public bool isDone { get; private set; }

        public byte[] data
        {
            get { return GetData(); }
        }

        public string text
        {
            get { return GetText(); }
        }

        protected virtual byte[] GetData()
        {
            return null;
        }

        /// <summary>
        /// Always decodes as UTF-8, where Unity takes the charset from the response's Content-Type
        /// and falls back to UTF-8.
        /// </summary>
        protected virtual string GetText()
        {
            byte[] bytes = GetData();
            return bytes != null ? Encoding.UTF8.GetString(bytes) : string.Empty;
        }

        // Engine side: the whole body has arrived.
        internal void Receive(byte[] body)
        {
            ReceiveBody(body);
            isDone = true;
        }

        internal abstract void ReceiveBody(byte[] body);

        public virtual void Dispose()
        {
        }
    }
}
