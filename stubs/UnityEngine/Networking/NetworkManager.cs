// Stand-in for the engine's UnityEngine.Networking.NetworkManager (UNet): starts the server and the client and turns their connect, ready and disconnect messages into the overridable callbacks.
using UnityEngine.Networking.Match;

namespace UnityEngine.Networking
{
    [AddComponentMenu("Network/NetworkManager")]
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;

        [SerializeField]
        private int m_NetworkPort = 7777;

        [SerializeField]
        private string m_ServerBindAddress = string.Empty;

        [SerializeField]
        private string m_NetworkAddress = "localhost";

        [SerializeField]
        private bool m_DontDestroyOnLoad = true;

        [SerializeField]
        private int m_MaxConnections = 4;

        [SerializeField]
        private float m_MaxDelay = 0.01f;

        public NetworkClient client;

        private ConnectionConfig _connectionConfig;

        public int networkPort
        {
            get { return m_NetworkPort; }
            set { m_NetworkPort = value; }
        }

        public string networkAddress
        {
            get { return m_NetworkAddress; }
            set { m_NetworkAddress = value; }
        }

        public ConnectionConfig connectionConfig
        {
            get
            {
                if (_connectionConfig == null)
                {
                    _connectionConfig = new ConnectionConfig();
                    _connectionConfig.AddChannel(QosType.ReliableSequenced);
                    _connectionConfig.AddChannel(QosType.Unreliable);
                }
                return _connectionConfig;
            }
        }

        public bool isNetworkActive { get; private set; }

        private void Awake()
        {
            InitializeSingleton();
        }

        private void InitializeSingleton()
        {
            if (singleton != null && singleton != this)
            {
                return;
            }
            singleton = this;
            if (m_DontDestroyOnLoad)
            {
                DontDestroyOnLoad(gameObject);
            }
        }

        public bool StartServer(ConnectionConfig config, int maxConnections)
        {
            InitializeSingleton();
            OnStartServer();
            if (config != null)
            {
                _connectionConfig = config;
            }
            if (maxConnections > 0)
            {
                m_MaxConnections = maxConnections;
            }
            NetworkServer.Configure(connectionConfig, m_MaxConnections);
            RegisterServerMessages();
            if (!NetworkServer.Listen(string.IsNullOrEmpty(m_ServerBindAddress) ? null : m_ServerBindAddress, m_NetworkPort))
            {
                if (LogFilter.logError)
                {
                    Debug.LogError("StartServer listen failed.");
                }
                return false;
            }
            isNetworkActive = true;
            return true;
        }

        private void RegisterServerMessages()
        {
            NetworkServer.RegisterHandler(MsgType.Connect, OnServerConnectInternal);
            NetworkServer.RegisterHandler(MsgType.Disconnect, OnServerDisconnectInternal);
            NetworkServer.RegisterHandler(MsgType.Ready, OnServerReadyMessageInternal);
        }

        public NetworkClient StartClient(MatchInfo info, ConnectionConfig config)
        {
            InitializeSingleton();
            if (config != null)
            {
                _connectionConfig = config;
            }
            isNetworkActive = true;
            client = new NetworkClient();
            client.Configure(connectionConfig, 1);
            client.RegisterHandler(MsgType.Connect, OnClientConnectInternal);
            client.RegisterHandler(MsgType.Disconnect, OnClientDisconnectInternal);
            client.RegisterHandler(MsgType.NotReady, OnClientNotReadyMessageInternal);
            if (string.IsNullOrEmpty(m_NetworkAddress))
            {
                if (LogFilter.logError)
                {
                    Debug.LogError("Must set the Network Address field in the manager");
                }
                return null;
            }
            client.Connect(m_NetworkAddress, m_NetworkPort);
            OnStartClient(client);
            return client;
        }

        public void StopClient()
        {
            OnStopClient();
            if (client != null)
            {
                client.Disconnect();
                client.Shutdown();
                client = null;
            }
            ClientScene.DestroyAllClientObjects();
            isNetworkActive = NetworkServer.active;
        }

        private void OnServerConnectInternal(NetworkMessage netMsg)
        {
            netMsg.conn.SetMaxDelay(m_MaxDelay);
            OnServerConnect(netMsg.conn);
        }

        private void OnServerDisconnectInternal(NetworkMessage netMsg)
        {
            OnServerDisconnect(netMsg.conn);
        }

        private void OnServerReadyMessageInternal(NetworkMessage netMsg)
        {
            OnServerReady(netMsg.conn);
        }

        private void OnClientConnectInternal(NetworkMessage netMsg)
        {
            netMsg.conn.SetMaxDelay(m_MaxDelay);
            OnClientConnect(netMsg.conn);
        }

        private void OnClientDisconnectInternal(NetworkMessage netMsg)
        {
            OnClientDisconnect(netMsg.conn);
        }

        private void OnClientNotReadyMessageInternal(NetworkMessage netMsg)
        {
            ClientScene.HandleClientDisconnect(netMsg.conn);
            OnClientNotReady(netMsg.conn);
        }

        public virtual void OnServerConnect(NetworkConnection conn)
        {
        }

        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            NetworkServer.DestroyPlayersForConnection(conn);
            if (conn.lastError != NetworkError.Ok && LogFilter.logError)
            {
                Debug.LogError("ServerDisconnected due to error: " + conn.lastError);
            }
        }

        public virtual void OnServerReady(NetworkConnection conn)
        {
            NetworkServer.SetClientReady(conn);
        }

        public virtual void OnClientConnect(NetworkConnection conn)
        {
            ClientScene.Ready(conn);
        }

        public virtual void OnClientDisconnect(NetworkConnection conn)
        {
            StopClient();
            if (conn.lastError != NetworkError.Ok && LogFilter.logError)
            {
                Debug.LogError("ClientDisconnected due to error: " + conn.lastError);
            }
        }

        public virtual void OnClientError(NetworkConnection conn, int errorCode)
        {
        }

        public virtual void OnClientNotReady(NetworkConnection conn)
        {
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStartClient(NetworkClient client)
        {
        }

        public virtual void OnStopClient()
        {
        }
    }
}
