// Stand-in for the engine's internal UnityEngine.Networking.NetworkScene (UNet): the client's spawned objects by network id and the spawn handlers by asset id.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    internal class NetworkScene
    {
        private readonly Dictionary<NetworkInstanceId, NetworkIdentity> m_LocalObjects = new Dictionary<NetworkInstanceId, NetworkIdentity>();

        internal static readonly Dictionary<NetworkHash128, GameObject> guidToPrefab = new Dictionary<NetworkHash128, GameObject>();
        internal static readonly Dictionary<NetworkHash128, SpawnDelegate> spawnHandlers = new Dictionary<NetworkHash128, SpawnDelegate>();
        internal static readonly Dictionary<NetworkHash128, UnSpawnDelegate> unspawnHandlers = new Dictionary<NetworkHash128, UnSpawnDelegate>();

        internal Dictionary<NetworkInstanceId, NetworkIdentity> localObjects
        {
            get { return m_LocalObjects; }
        }

        /// <summary>
        /// UNet's version also takes client and server flags, keeps an identity already stored
        /// under the id and updates those flags on it. This stub always stores the object's
        /// NetworkIdentity afresh and tracks no such flags.
        /// </summary>
        internal void SetLocalObject(NetworkInstanceId netId, GameObject obj)
        {
            if (obj == null)
            {
                m_LocalObjects[netId] = null;
                return;
            }
            m_LocalObjects[netId] = obj.GetComponent<NetworkIdentity>();
        }

        internal bool GetNetworkIdentity(NetworkInstanceId netId, out NetworkIdentity uv)
        {
            return m_LocalObjects.TryGetValue(netId, out uv) && uv != null;
        }

        internal bool RemoveLocalObject(NetworkInstanceId netId)
        {
            return m_LocalObjects.Remove(netId);
        }

        internal void ClearLocalObjects()
        {
            m_LocalObjects.Clear();
        }

        internal static void RegisterSpawnHandler(NetworkHash128 assetId, SpawnDelegate spawnHandler, UnSpawnDelegate unspawnHandler)
        {
            if (spawnHandler == null || unspawnHandler == null)
            {
                if (LogFilter.logError)
                {
                    Debug.LogError("RegisterSpawnHandler custom spawn function null for " + assetId);
                }
                return;
            }
            spawnHandlers[assetId] = spawnHandler;
            unspawnHandlers[assetId] = unspawnHandler;
        }

        internal static void UnregisterSpawnHandler(NetworkHash128 assetId)
        {
            spawnHandlers.Remove(assetId);
            unspawnHandlers.Remove(assetId);
        }

        internal static bool InvokeUnSpawnHandler(NetworkHash128 assetId, GameObject obj)
        {
            UnSpawnDelegate handler;
            if (unspawnHandlers.TryGetValue(assetId, out handler) && handler != null)
            {
                handler(obj);
                return true;
            }
            return false;
        }
    }
}
