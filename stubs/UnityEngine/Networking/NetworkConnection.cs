// Stand-in for the engine's UnityEngine.Networking.NetworkConnection (UNet): one end of a client-server link; sends messages by channel and dispatches the ones received.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkConnection : IDisposable
    {
        private ChannelBuffer[] m_Channels;
        private NetworkWriter m_Writer;
        private NetworkMessageHandlers m_MessageHandlers;
        private readonly HashSet<NetworkIdentity> m_VisList = new HashSet<NetworkIdentity>();
        private readonly Queue<KeyValuePair<byte, byte[]>> _incoming = new Queue<KeyValuePair<byte, byte[]>>();

        public int hostId = -1;
        public int connectionId = -1;
        public bool isReady;
        public string address;
        public float lastMessageTime;

        private int _inMsgs;
        private int _inBytes;
        private int _outMsgs;
        private int _outBytes;

        public NetworkConnection()
        {
            m_Writer = new NetworkWriter();
        }

        internal NetworkLink Link { get; set; }

        public bool isConnected
        {
            get { return hostId != -1; }
        }

        public NetworkError lastError { get; internal set; }

        internal void Initialize(string networkAddress, int networkHostId, int networkConnectionId, ConnectionConfig config)
        {
            address = networkAddress;
            hostId = networkHostId;
            connectionId = networkConnectionId;
            int channelCount = config == null || config.ChannelCount == 0 ? 2 : config.ChannelCount;
            int packetSize = config == null ? 1440 : config.PacketSize;
            m_Channels = new ChannelBuffer[channelCount];
            for (int i = 0; i < channelCount; i++)
            {
                m_Channels[i] = new ChannelBuffer(this, packetSize, (byte)i);
            }
        }

        internal void SetHandlers(NetworkMessageHandlers handlers)
        {
            m_MessageHandlers = handlers;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only drops the channels. The engine's Dispose also disposes each channel and strips
            // this connection's client authority from the objects it owns.
            m_Channels = null;
        }

        public void SetMaxDelay(float seconds)
        {
            if (m_Channels == null)
            {
                return;
            }
            for (int i = 0; i < m_Channels.Length; i++)
            {
                m_Channels[i].maxDelay = seconds;
            }
        }

        public void Disconnect()
        {
            address = string.Empty;
            isReady = false;
            ClientScene.HandleClientDisconnect(this);
            if (hostId == -1)
            {
                return;
            }
            if (Link != null)
            {
                Link.Close();
            }
            RemoveObservers();
            hostId = -1;
        }

        public bool InvokeHandlerNoData(short msgType)
        {
            return InvokeHandler(msgType, null, 0);
        }

        public bool InvokeHandler(short msgType, NetworkReader reader, int channelId)
        {
            NetworkMessageDelegate handler = m_MessageHandlers == null ? null : m_MessageHandlers.GetHandler(msgType);
            if (handler == null)
            {
                return false;
            }
            NetworkMessage message = new NetworkMessage();
            message.msgType = msgType;
            message.conn = this;
            message.reader = reader;
            message.channelId = channelId;
            handler(message);
            return true;
        }

        public void FlushChannels()
        {
            if (m_Channels == null)
            {
                return;
            }
            for (int i = 0; i < m_Channels.Length; i++)
            {
                m_Channels[i].CheckInternalBuffer();
            }
        }

        public virtual bool Send(short msgType, MessageBase msg)
        {
            return SendByChannel(msgType, msg, Channels.DefaultReliable);
        }

        public virtual bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            m_Writer.StartMessage(msgType);
            msg.Serialize(m_Writer);
            m_Writer.FinishMessage();
            return SendWriter(m_Writer, channelId);
        }

        public virtual bool SendBytes(byte[] bytes, int numBytes, int channelId)
        {
            if (!CheckChannel(channelId))
            {
                return false;
            }
            if (!m_Channels[channelId].SendBytes(bytes, numBytes))
            {
                return false;
            }
            _outMsgs++;
            _outBytes += numBytes;
            if (m_Channels[channelId].maxDelay <= 0f)
            {
                m_Channels[channelId].SendInternalBuffer();
            }
            return true;
        }

        public virtual bool SendWriter(NetworkWriter writer, int channelId)
        {
            return SendBytes(writer.AsArray(), writer.Position, channelId);
        }

        private bool CheckChannel(int channelId)
        {
            if (m_Channels == null)
            {
                if (LogFilter.logWarn)
                {
                    Debug.LogWarning("Channels not initialized sending on id '" + channelId);
                }
                return false;
            }
            if (channelId < 0 || channelId >= m_Channels.Length)
            {
                if (LogFilter.logError)
                {
                    Debug.LogError("Invalid channel when sending buffered data, '" + channelId + "'. Current channel count is " + m_Channels.Length);
                }
                return false;
            }
            return true;
        }

        internal bool TransportSend(byte channelId, byte[] packet)
        {
            if (Link == null || !isConnected)
            {
                return false;
            }
            return Link.Send(channelId, packet);
        }

        internal void EnqueuePacket(byte channelId, byte[] packet)
        {
            _incoming.Enqueue(new KeyValuePair<byte, byte[]>(channelId, packet));
        }

        // Engine side: reads what arrived and calls the handler of each message, in the order sent.
        internal void HandleIncoming()
        {
            if (Link != null)
            {
                Link.Poll(this);
            }
            while (_incoming.Count > 0 && isConnected)
            {
                KeyValuePair<byte, byte[]> packet = _incoming.Dequeue();
                HandleBytes(packet.Value, packet.Value.Length, packet.Key);
            }
        }

        protected void HandleBytes(byte[] buffer, int receivedSize, int channelId)
        {
            NetworkReader reader = new NetworkReader(buffer, receivedSize);
            while (reader.Position < receivedSize)
            {
                ushort size = reader.ReadUInt16();
                short msgType = reader.ReadInt16();
                byte[] payload = reader.ReadBytes(size);
                _inMsgs++;
                _inBytes += size + 4;
                lastMessageTime = Time.time;
                NetworkReader msgReader = new NetworkReader(payload);
                if (!InvokeHandler(msgType, msgReader, channelId))
                {
                    if (LogFilter.logError)
                    {
                        Debug.LogError("Unknown message ID " + msgType + " connId:" + connectionId);
                    }
                }
            }
        }

        public void GetStatsOut(out int numMsgs, out int numBufferedMsgs, out int numBytes, out int lastBufferedPerSecond)
        {
            numMsgs = _outMsgs;
            // The buffered-message count and rate are always 0 here, while the engine sums them
            // over its channels.
            numBufferedMsgs = 0;
            numBytes = _outBytes;
            lastBufferedPerSecond = 0;
        }

        public void GetStatsIn(out int numMsgs, out int numBytes)
        {
            numMsgs = _inMsgs;
            numBytes = _inBytes;
        }

        internal void AddToVisList(NetworkIdentity identity)
        {
            m_VisList.Add(identity);
        }

        internal void RemoveFromVisList(NetworkIdentity identity, bool isDestroyed)
        {
            // isDestroyed is ignored. When the object is not being destroyed, the engine's version
            // also tells the client to hide it.
            m_VisList.Remove(identity);
        }

        internal void RemoveObservers()
        {
            foreach (NetworkIdentity identity in new List<NetworkIdentity>(m_VisList))
            {
                if (identity != null)
                {
                    identity.RemoveObserverInternal(this);
                }
            }
            m_VisList.Clear();
        }

        public override string ToString()
        {
            return string.Format("hostId: {0} connectionId: {1} isReady: {2} channel count: {3}", hostId, connectionId, isReady, m_Channels != null ? m_Channels.Length : 0);
        }
    }
}
