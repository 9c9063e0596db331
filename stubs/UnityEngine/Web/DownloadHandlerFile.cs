// Stand-in for the engine's UnityEngine.Networking.DownloadHandlerFile: writes the body to a file.
using System.IO;

namespace UnityEngine.Networking
{
    /// <summary>
    /// data is null and text empty here, where Unity's DownloadHandlerFile throws
    /// NotSupportedException for both.
    /// </summary>
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string _path;

        public DownloadHandlerFile(string path)
        {
            _path = path;
        }

        internal override void ReceiveBody(byte[] body)
        {
            string folder = Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllBytes(_path, body);
        }
    }
}
