using UnityEngine.Networking;

namespace Network
{
    public static class NetworkReaderExt
    {
        /// <summary>
        /// Reads size bytes into the start of buffer.
        /// </summary>
        public static void ReadBuffer(this NetworkReader reader, byte[] buffer, int size)
        {
            for (var i = 0; i < size; ++i)
            {
                buffer[i] = reader.ReadByte();
            }
        }
    }
}
