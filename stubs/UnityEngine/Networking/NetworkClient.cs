// Stand-in for the engine's UnityEngine.Networking.NetworkClient (UNet): connects to a server (in memory when it runs in this process, else over TCP) and dispatches its messages each frame.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        private enum ConnectState
        {
            None,
            Connecting,
            Connected,
            Disconnected
        }

        private static readonly List<NetworkClient> s_Clients = new List<NetworkClient>();
        private static bool s_IsActive;

        private readonly NetworkMessageHandlers m_MessageHandlers = new NetworkMessageHandlers();
        private NetworkConnection m_Connection;
        private ConnectionConfig m_Config;
        private ConnectState m_AsyncConnect = ConnectState.None;
        private string m_ServerIp = string.Empty;
        private int m_ServerPort;

        public NetworkClient()
        {
            AddClient(this);
        }

        public static List<NetworkClient> allClients
        {
            get { return s_Clients; }
        }

        public static bool active
        {
            get { return s_IsActive; }
        }

        public NetworkConnection connection
        {
            get { return m_Connection; }
        }

        public bool isConnected
        {
            get { return m_AsyncConnect == ConnectState.Connected; }
        }

        internal static void AddClient(NetworkClient client)
        {
            s_Clients.Add(client);
        }

        internal static bool RemoveClient(NetworkClient client)
        {
            return s_Clients.Remove(client);
        }

        internal static void SetActive(bool state)
        {
            s_IsActive = state;
        }

        public bool Configure(ConnectionConfig config, int maxConnections)
        {
            // maxConnections is ignored and only the config is kept, while the engine builds a
            // host topology from both.
            m_Config = config;
            return true;
        }

        public void Connect(string serverIp, int serverPort)
        {
            m_ServerIp = serverIp;
            m_ServerPort = serverPort;
            ClientScene.RegisterSystemHandlers(this);
            m_Connection = new NetworkConnection();
            m_Connection.SetHandlers(m_MessageHandlers);
            if (NetworkServer.IsListeningLocally(serverIp, serverPort))
            {
                m_Connection.Initialize(serverIp, 0, 0, m_Config);
                NetworkServer.ConnectLocal(m_Connection);
            }
            else
            {
                SocketLink link = new SocketLink(serverIp, serverPort, m_Config == null ? 2000u : m_Config.ConnectTimeout);
                m_Connection.Initialize(serverIp, 0, 0, m_Config);
                m_Connection.Link = link;
            }
            m_AsyncConnect = ConnectState.Connecting;
            SetActive(true);
            NetworkTransport.EnsurePump();
        }

        public bool ReconnectToNewHost(string serverIp, int serverPort)
        {
            if (!active)
            {
                if (LogFilter.logError)
                {
                    Debug.LogError("Reconnect - NetworkClient must be active");
                }
                return false;
            }
            if (m_Connection == null)
            {
                if (LogFilter.logError)
                {
                    Debug.LogError("Reconnect - no old connection exists");
                }
                return false;
            }
            if (m_Connection.isConnected)
            {
                m_Connection.Disconnect();
            }
            Connect(serverIp, serverPort);
            return true;
        }

        public virtual void Disconnect()
        {
            m_AsyncConnect = ConnectState.Disconnected;
            ClientScene.HandleClientDisconnect(m_Connection);
            if (m_Connection != null)
            {
                m_Connection.Disconnect();
                m_Connection.Dispose();
                m_Connection = null;
            }
        }

        public void Shutdown()
        {
            if (m_Connection != null && m_Connection.isConnected)
            {
                m_Connection.Disconnect();
            }
            m_Connection = null;
            m_AsyncConnect = ConnectState.None;
            RemoveClient(this);
            if (s_Clients.Count == 0)
            {
                SetActive(false);
            }
        }

        public bool Send(short msgType, MessageBase msg)
        {
            return SendByChannel(msgType, msg, Channels.DefaultReliable);
        }

        public bool SendUnreliable(short msgType, MessageBase msg)
        {
            return SendByChannel(msgType, msg, Channels.DefaultUnreliable);
        }

        public bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            if (m_Connection == null || m_AsyncConnect != ConnectState.Connected)
            {
                if (LogFilter.logError)
                {
                    Debug.LogError("NetworkClient SendByChannel when not connected to a server");
                }
                return false;
            }
            return m_Connection.SendByChannel(msgType, msg, channelId);
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            m_MessageHandlers.RegisterHandler(msgType, handler);
        }

        internal void RegisterHandlerSafe(short msgType, NetworkMessageDelegate handler)
        {
            m_MessageHandlers.RegisterHandlerSafe(msgType, handler);
        }

        public void GetStatsOut(out int numMsgs, out int numBufferedMsgs, out int numBytes, out int lastBufferedPerSecond)
        {
            numMsgs = 0;
            numBufferedMsgs = 0;
            numBytes = 0;
            lastBufferedPerSecond = 0;
            if (m_Connection != null)
            {
                m_Connection.GetStatsOut(out numMsgs, out numBufferedMsgs, out numBytes, out lastBufferedPerSecond);
            }
        }

        public void GetStatsIn(out int numMsgs, out int numBytes)
        {
            numMsgs = 0;
            numBytes = 0;
            if (m_Connection != null)
            {
                m_Connection.GetStatsIn(out numMsgs, out numBytes);
            }
        }

        // No pings go over the stand-in's links, so the round trip reads 0.
        public int GetRTT()
        {
            return 0;
        }

        // Engine side, once a frame: finishes the connect, dispatches what arrived, notices a drop, flushes.
        internal virtual void Update()
        {
            if (m_Connection == null || m_Connection.Link == null)
            {
                return;
            }
            NetworkConnection conn = m_Connection;
            if (m_AsyncConnect == ConnectState.Connecting)
            {
                conn.Link.Poll(conn);
                if (conn.Link.IsOpen)
                {
                    m_AsyncConnect = ConnectState.Connected;
                    conn.InvokeHandlerNoData(MsgType.Connect);
                }
                else if (conn.Link.IsClosed)
                {
                    Drop(conn);
                    return;
                }
                else
                {
                    return;
                }
            }
            if (m_AsyncConnect != ConnectState.Connected || conn != m_Connection)
            {
                return;
            }
            conn.HandleIncoming();
            if (conn != m_Connection)
            {
                return;
            }
            if (conn.Link.IsClosed && conn.isConnected)
            {
                Drop(conn);
                return;
            }
            conn.FlushChannels();
        }

        private void Drop(NetworkConnection conn)
        {
            m_AsyncConnect = ConnectState.Disconnected;
            conn.lastError = conn.Link.CloseError;
            conn.InvokeHandlerNoData(MsgType.Disconnect);
            conn.hostId = -1;
            ClientScene.HandleClientDisconnect(conn);
        }

        internal static void UpdateClients()
        {
            foreach (NetworkClient client in new List<NetworkClient>(s_Clients))
            {
                client.Update();
            }
        }
    }
}
