// Stand-in for the engine's UnityEngine.Networking.NetworkIdentity (UNet): the network id, asset id and observers of a spawned object.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UnityEngine.Networking
{
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    [AddComponentMenu("Network/NetworkIdentity")]
    public sealed class NetworkIdentity : MonoBehaviour
    {
        [SerializeField]
        private string m_AssetId;

        [SerializeField]
        private bool m_LocalPlayerAuthority;

        private NetworkInstanceId _netId;
        private NetworkHash128 _dynamicAssetId;
        private bool _isServer;
        private bool _isClient;
        private bool _hasAuthority;
        private NetworkConnection _connectionToServer;
        private NetworkConnection _connectionToClient;
        private readonly List<NetworkConnection> _observers = new List<NetworkConnection>();
        private readonly HashSet<int> _observerConnections = new HashSet<int>();

        public NetworkInstanceId netId
        {
            get { return _netId; }
        }

        public NetworkHash128 assetId
        {
            get
            {
                if (!_dynamicAssetId.IsValid() && !string.IsNullOrEmpty(m_AssetId))
                {
                    _dynamicAssetId = NetworkHash128.Parse(m_AssetId);
                }
                return _dynamicAssetId;
            }
        }

        public ReadOnlyCollection<NetworkConnection> observers
        {
            get { return new ReadOnlyCollection<NetworkConnection>(_observers); }
        }

        internal void SetDynamicAssetId(NetworkHash128 newAssetId)
        {
            if (newAssetId.IsValid())
            {
                _dynamicAssetId = newAssetId;
            }
        }

        internal void SetNetworkInstanceId(NetworkInstanceId newNetId)
        {
            _netId = newNetId;
        }

        internal void SetConnectionToServer(NetworkConnection conn)
        {
            _connectionToServer = conn;
        }

        internal void ResetState()
        {
            _netId = NetworkInstanceId.Zero;
            _isServer = false;
            _isClient = false;
            _hasAuthority = false;
            _connectionToServer = null;
            _connectionToClient = null;
            ClearObservers();
        }

        private NetworkBehaviour[] Behaviours()
        {
            return GetComponents<NetworkBehaviour>();
        }

        internal void OnStartServer()
        {
            if (_isServer)
            {
                return;
            }
            _isServer = true;
            _hasAuthority = !m_LocalPlayerAuthority;
            foreach (NetworkBehaviour comp in Behaviours())
            {
                try
                {
                    comp.OnStartServer();
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Exception in OnStartServer:" + e.Message + " " + e.StackTrace);
                }
            }
        }

        internal void OnStartClient()
        {
            if (_isClient)
            {
                return;
            }
            _isClient = true;
            foreach (NetworkBehaviour comp in Behaviours())
            {
                try
                {
                    comp.OnStartClient();
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Exception in OnStartClient:" + e.Message + " " + e.StackTrace);
                }
            }
        }

        internal void OnNetworkDestroy()
        {
            foreach (NetworkBehaviour comp in Behaviours())
            {
                comp.OnNetworkDestroy();
            }
            _isServer = false;
        }

        internal void UNetSerializeAllVars(NetworkWriter writer)
        {
            foreach (NetworkBehaviour comp in Behaviours())
            {
                comp.OnSerialize(writer, true);
            }
        }

        internal void OnUpdateVars(NetworkReader reader, bool initialState)
        {
            foreach (NetworkBehaviour comp in Behaviours())
            {
                comp.OnDeserialize(reader, initialState);
            }
        }

        internal bool OnCheckObserver(NetworkConnection conn)
        {
            foreach (NetworkBehaviour comp in Behaviours())
            {
                try
                {
                    if (!comp.OnCheckObserver(conn))
                    {
                        return false;
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Exception in OnCheckObserver:" + e.Message + " " + e.StackTrace);
                }
            }
            return true;
        }

        internal void AddObserver(NetworkConnection conn)
        {
            if (_observerConnections.Contains(conn.connectionId))
            {
                return;
            }
            _observers.Add(conn);
            _observerConnections.Add(conn.connectionId);
            conn.AddToVisList(this);
            NetworkServer.SendSpawnMessage(this, conn);
        }

        internal void RemoveObserverInternal(NetworkConnection conn)
        {
            _observers.Remove(conn);
            _observerConnections.Remove(conn.connectionId);
        }

        internal void ClearObservers()
        {
            foreach (NetworkConnection conn in _observers)
            {
                conn.RemoveFromVisList(this, true);
            }
            _observers.Clear();
            _observerConnections.Clear();
        }

        public void RebuildObservers(bool initialize)
        {
            if (!NetworkServer.active || _netId.IsEmpty())
            {
                return;
            }
            HashSet<NetworkConnection> newObservers = new HashSet<NetworkConnection>();
            bool result = false;
            foreach (NetworkBehaviour comp in Behaviours())
            {
                result |= comp.OnRebuildObservers(newObservers, initialize);
            }
            if (!result)
            {
                if (initialize)
                {
                    foreach (NetworkConnection conn in NetworkServer.connections)
                    {
                        if (conn.isReady && OnCheckObserver(conn))
                        {
                            AddObserver(conn);
                        }
                    }
                }
                return;
            }
            foreach (NetworkConnection conn in newObservers)
            {
                if (conn != null && conn.isReady && !_observerConnections.Contains(conn.connectionId))
                {
                    AddObserver(conn);
                }
            }
            foreach (NetworkConnection conn in new List<NetworkConnection>(_observers))
            {
                if (!newObservers.Contains(conn))
                {
                    RemoveObserverInternal(conn);
                    conn.RemoveFromVisList(this, false);
                    NetworkServer.HideForConnection(this, conn);
                }
            }
        }

        // Called by reflection from src's network statistics, as on the engine's type.
        internal void HandleRPC(int cmdHash, NetworkReader reader)
        {
        }

        private void OnDestroy()
        {
            if (_isServer && NetworkServer.active)
            {
                NetworkServer.UnSpawn(gameObject);
            }
        }
    }
}
