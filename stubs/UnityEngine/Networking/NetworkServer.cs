// Stand-in for the engine's UnityEngine.Networking.NetworkServer (UNet): listens on a port (TCP, and in memory for clients of the same process), dispatches client messages and spawns objects to observers.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
    public sealed class NetworkServer
    {
        private static bool s_Active;
        private static int s_ListenPort = -1;
        private static TcpListener s_Listener;
        private static ConnectionConfig s_Config;
        private static int s_MaxConnections = 16;
        private static int s_NextConnectionId;
        private static uint s_NextNetworkId = 1;
        private static readonly NetworkMessageHandlers s_MessageHandlers = new NetworkMessageHandlers();
        private static readonly List<NetworkConnection> s_Connections = new List<NetworkConnection>();
        private static readonly ReadOnlyCollection<NetworkConnection> s_ConnectionsReadOnly = new ReadOnlyCollection<NetworkConnection>(s_Connections);
        private static readonly List<NetworkConnection> s_PendingLocal = new List<NetworkConnection>();
        private static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();

        private NetworkServer()
        {
        }

        public static bool active
        {
            get { return s_Active; }
        }

        public static ReadOnlyCollection<NetworkConnection> connections
        {
            get { return s_ConnectionsReadOnly; }
        }

        public static Dictionary<NetworkInstanceId, NetworkIdentity> objects
        {
            get { return s_Objects; }
        }

        public static bool Configure(ConnectionConfig config, int maxConnections)
        {
            s_Config = config;
            s_MaxConnections = maxConnections;
            return true;
        }

        /// <summary>
        /// Unlike UNet, which opens a UDP host through NetworkTransport and returns false when that
        /// fails, this stub listens on TCP and returns true even when no socket can be opened, so
        /// then only clients of the same process can connect.
        /// </summary>
        public static bool Listen(string ipAddress, int serverPort)
        {
            if (s_Listener != null)
            {
                s_Listener.Stop();
                s_Listener = null;
            }
            s_ListenPort = serverPort;
            s_Active = true;
            RegisterSystemHandlers();
            IPAddress address;
            if (string.IsNullOrEmpty(ipAddress) || !IPAddress.TryParse(ipAddress, out address))
            {
                address = IPAddress.Any;
            }
            try
            {
                s_Listener = new TcpListener(address, serverPort);
                s_Listener.Start();
            }
            catch (SocketException e)
            {
                s_Listener = null;
                if (LogFilter.logWarn)
                {
                    Debug.LogWarning("NetworkServer: no TCP socket on port " + serverPort + " (" + e.SocketErrorCode + "); only clients of this process can connect.");
                }
            }
            NetworkTransport.EnsurePump();
            if (LogFilter.logDebug)
            {
                Debug.Log("Server listen port:" + serverPort);
            }
            return true;
        }

        /// <summary>
        /// Only Ready gets a built-in handler in this stub; UNet's server also handles messages
        /// such as AddPlayer, RemovePlayer, NotReady and Command.
        /// </summary>
        private static void RegisterSystemHandlers()
        {
            s_MessageHandlers.RegisterHandlerSafe(MsgType.Ready, OnClientReadyMessage);
        }

        // A client of this process connects in memory: the server side shows up at the next update.
        internal static NetworkConnection ConnectLocal(NetworkConnection clientConnection)
        {
            NetworkConnection serverConnection = new NetworkConnection();
            serverConnection.Initialize("localClient", 0, ++s_NextConnectionId, s_Config);
            serverConnection.SetHandlers(s_MessageHandlers);
            LoopbackLink.Pair(clientConnection, serverConnection);
            s_PendingLocal.Add(serverConnection);
            return serverConnection;
        }

        internal static bool IsListeningLocally(string host, int port)
        {
            if (!s_Active || port != s_ListenPort)
            {
                return false;
            }
            if (host == "localhost" || host == "0.0.0.0")
            {
                return true;
            }
            IPAddress address;
            return IPAddress.TryParse(host, out address) && (IPAddress.IsLoopback(address) || address.Equals(IPAddress.Any));
        }

        // Engine side, once a frame: accepts, reads and dispatches, drops closed connections, flushes.
        internal static void Update()
        {
            if (!s_Active)
            {
                return;
            }
            AcceptConnections();
            foreach (NetworkConnection conn in new List<NetworkConnection>(s_Connections))
            {
                if (conn.Link == null)
                {
                    continue;
                }
                conn.HandleIncoming();
                if (conn.Link.IsClosed || !conn.isConnected)
                {
                    conn.lastError = conn.Link.IsClosed ? conn.Link.CloseError : NetworkError.Ok;
                    s_Connections.Remove(conn);
                    conn.InvokeHandlerNoData(MsgType.Disconnect);
                    conn.RemoveObservers();
                    conn.hostId = -1;
                    conn.isReady = false;
                    continue;
                }
                conn.FlushChannels();
            }
        }

        private static void AcceptConnections()
        {
            List<NetworkConnection> accepted = new List<NetworkConnection>(s_PendingLocal);
            s_PendingLocal.Clear();
            while (s_Listener != null && s_Listener.Pending())
            {
                SocketLink link = new SocketLink(s_Listener.AcceptSocket());
                NetworkConnection conn = new NetworkConnection();
                conn.Initialize(link.RemoteAddress, 0, ++s_NextConnectionId, s_Config);
                conn.SetHandlers(s_MessageHandlers);
                conn.Link = link;
                accepted.Add(conn);
            }
            foreach (NetworkConnection conn in accepted)
            {
                if (conn.Link.IsClosed)
                {
                    continue;
                }
                if (s_Connections.Count >= s_MaxConnections)
                {
                    conn.Disconnect();
                    continue;
                }
                s_Connections.Add(conn);
                conn.InvokeHandlerNoData(MsgType.Connect);
            }
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            s_MessageHandlers.RegisterHandler(msgType, handler);
        }

        /// <summary>
        /// Unlike UNet, no SpawnFinished messages bracket the spawns here; the ready connection is
        /// only added as an observer of the active objects whose observer check passes.
        /// </summary>
        public static void SetClientReady(NetworkConnection conn)
        {
            if (conn.isReady)
            {
                return;
            }
            conn.isReady = true;
            foreach (NetworkIdentity identity in new List<NetworkIdentity>(s_Objects.Values))
            {
                if (identity != null && identity.gameObject.activeSelf && identity.OnCheckObserver(conn))
                {
                    identity.AddObserver(conn);
                }
            }
        }

        /// <summary>
        /// The body is empty in this stub, so nothing is destroyed; UNet destroys the player
        /// objects of the connection.
        /// </summary>
        public static void DestroyPlayersForConnection(NetworkConnection conn)
        {
        }

        private static void OnClientReadyMessage(NetworkMessage netMsg)
        {
            SetClientReady(netMsg.conn);
        }

        public static void Spawn(GameObject obj, NetworkHash128 assetId)
        {
            if (!s_Active)
            {
                if (LogFilter.logError)
                {
                    Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
                }
                return;
            }
            NetworkIdentity identity = obj == null ? null : obj.GetComponent<NetworkIdentity>();
            // An object without a NetworkIdentity returns silently here, where UNet logs an error.
            if (identity == null)
            {
                return;
            }
            identity.SetDynamicAssetId(assetId);
            if (identity.netId.IsEmpty())
            {
                identity.SetNetworkInstanceId(new NetworkInstanceId(s_NextNetworkId++));
            }
            s_Objects[identity.netId] = identity;
            identity.OnStartServer();
            identity.RebuildObservers(true);
        }

        public static void UnSpawn(GameObject obj)
        {
            UnSpawnObject(obj, false);
        }

        public static void Destroy(GameObject obj)
        {
            UnSpawnObject(obj, true);
        }

        private static void UnSpawnObject(GameObject obj, bool destroy)
        {
            NetworkIdentity identity = obj == null ? null : obj.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                return;
            }
            s_Objects.Remove(identity.netId);
            ObjectDestroyMessage msg = new ObjectDestroyMessage();
            msg.netId = identity.netId;
            foreach (NetworkConnection conn in new List<NetworkConnection>(identity.observers))
            {
                conn.Send(MsgType.ObjectDestroy, msg);
            }
            identity.ClearObservers();
            identity.OnNetworkDestroy();
            if (destroy)
            {
                Object.Destroy(obj);
            }
            identity.ResetState();
        }

        // Sends the spawn of an object to one observer: its id, asset id, position and OnSerialize state.
        internal static void SendSpawnMessage(NetworkIdentity identity, NetworkConnection conn)
        {
            ObjectSpawnMessage msg = new ObjectSpawnMessage();
            msg.netId = identity.netId;
            msg.assetId = identity.assetId;
            msg.position = identity.transform.position;
            msg.rotation = identity.transform.rotation;
            NetworkWriter writer = new NetworkWriter();
            identity.UNetSerializeAllVars(writer);
            msg.payload = writer.ToArray();
            conn.Send(MsgType.ObjectSpawn, msg);
        }

        internal static void HideForConnection(NetworkIdentity identity, NetworkConnection conn)
        {
            ObjectDestroyMessage msg = new ObjectDestroyMessage();
            msg.netId = identity.netId;
            conn.Send(MsgType.ObjectHide, msg);
        }
    }
}
