// Stand-in for the engine's internal UnityEngine.Networking.ChannelBuffer (UNet): one channel of a connection; queued bytes go out on flush.
namespace UnityEngine.Networking
{
    internal class ChannelBuffer
    {
        private readonly NetworkConnection _connection;
        private readonly byte _channelId;
        private ChannelPacket m_CurrentPacket;

        public ChannelBuffer(NetworkConnection conn, int bufferSize, byte cid)
        {
            _connection = conn;
            _channelId = cid;
            m_CurrentPacket = new ChannelPacket(bufferSize);
        }

        public float maxDelay { get; set; }

        public bool SendBytes(byte[] bytes, int bytesToSend)
        {
            if (bytesToSend <= 0 || bytesToSend > NetworkMessage.MaxMessageSize)
            {
                return false;
            }
            m_CurrentPacket.Write(bytes, bytesToSend);
            return true;
        }

        public bool SendInternalBuffer()
        {
            if (m_CurrentPacket.IsEmpty())
            {
                return false;
            }
            byte[] packet = m_CurrentPacket.ToArray();
            m_CurrentPacket.Reset();
            return _connection.TransportSend(_channelId, packet);
        }

        /// <summary>
        /// Sends whatever is queued as soon as it is called, while the engine's version waits until
        /// maxDelay has passed since the last flush.
        /// </summary>
        internal void CheckInternalBuffer()
        {
            SendInternalBuffer();
        }
    }
}
