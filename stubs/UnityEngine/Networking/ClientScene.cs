// Stand-in for the engine's UnityEngine.Networking.ClientScene (UNet): the client's ready state and the objects the server spawned on it.
using System.Collections.Generic;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
    public class ClientScene
    {
        private static bool s_IsReady;
        private static NetworkConnection s_ReadyConnection;
        private static NetworkScene s_NetworkScene = new NetworkScene();

        public static Dictionary<NetworkInstanceId, NetworkIdentity> objects
        {
            get { return s_NetworkScene.localObjects; }
        }

        public static Dictionary<NetworkHash128, GameObject> prefabs
        {
            get { return NetworkScene.guidToPrefab; }
        }

        public static bool Ready(NetworkConnection conn)
        {
            if (s_IsReady)
            {
                if (LogFilter.logError)
                {
                    Debug.LogError("A connection has already been set as ready. There can only be one.");
                }
                return false;
            }
            if (conn == null)
            {
                if (LogFilter.logError)
                {
                    Debug.LogError("Ready() called with invalid connection object: conn=null");
                }
                return false;
            }
            conn.Send(MsgType.Ready, new ReadyMessage());
            s_IsReady = true;
            s_ReadyConnection = conn;
            s_ReadyConnection.isReady = true;
            return true;
        }

        public static void RegisterSpawnHandler(NetworkHash128 assetId, SpawnDelegate spawnHandler, UnSpawnDelegate unspawnHandler)
        {
            NetworkScene.RegisterSpawnHandler(assetId, spawnHandler, unspawnHandler);
        }

        public static void UnregisterSpawnHandler(NetworkHash128 assetId)
        {
            NetworkScene.UnregisterSpawnHandler(assetId);
        }

        public static void DestroyAllClientObjects()
        {
            foreach (NetworkIdentity identity in new List<NetworkIdentity>(s_NetworkScene.localObjects.Values))
            {
                if (identity == null || identity.gameObject == null)
                {
                    continue;
                }
                if (!NetworkScene.InvokeUnSpawnHandler(identity.assetId, identity.gameObject))
                {
                    Object.Destroy(identity.gameObject);
                }
            }
            s_NetworkScene.ClearLocalObjects();
        }

        internal static void HandleClientDisconnect(NetworkConnection conn)
        {
            if (s_ReadyConnection == conn && s_IsReady)
            {
                s_IsReady = false;
                s_ReadyConnection = null;
            }
        }

        /// <summary>
        /// Only spawn, destroy and hide get handlers here. The engine's client also registers
        /// scene-object spawn, UpdateVars, owner and other system messages, so this stub treats
        /// those as unknown.
        /// </summary>
        internal static void RegisterSystemHandlers(NetworkClient client)
        {
            client.RegisterHandlerSafe(MsgType.ObjectSpawn, OnObjectSpawn);
            client.RegisterHandlerSafe(MsgType.ObjectDestroy, OnObjectDestroy);
            client.RegisterHandlerSafe(MsgType.ObjectHide, OnObjectDestroy);
        }

        private static void OnObjectSpawn(NetworkMessage netMsg)
        {
            ObjectSpawnMessage msg = netMsg.ReadMessage<ObjectSpawnMessage>();
            NetworkIdentity localObject;
            if (s_NetworkScene.GetNetworkIdentity(msg.netId, out localObject))
            {
                localObject.OnUpdateVars(new NetworkReader(msg.payload), true);
                return;
            }
            GameObject obj = null;
            SpawnDelegate handler;
            GameObject prefab;
            if (NetworkScene.spawnHandlers.TryGetValue(msg.assetId, out handler) && handler != null)
            {
                obj = handler(msg.position, msg.assetId);
            }
            else if (NetworkScene.guidToPrefab.TryGetValue(msg.assetId, out prefab) && prefab != null)
            {
                obj = Object.Instantiate(prefab, msg.position, msg.rotation);
            }
            if (obj == null)
            {
                if (LogFilter.logError)
                {
                    Debug.LogError("Failed to spawn server object, did you forget to add it to the NetworkManager? assetId=" + msg.assetId + " netId=" + msg.netId);
                }
                return;
            }
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                if (LogFilter.logError)
                {
                    Debug.LogError("Client object spawned for " + msg.assetId + " does not have a NetworkIdentity");
                }
                return;
            }
            identity.SetDynamicAssetId(msg.assetId);
            identity.SetNetworkInstanceId(msg.netId);
            identity.SetConnectionToServer(netMsg.conn);
            s_NetworkScene.SetLocalObject(msg.netId, obj);
            if (msg.payload != null && msg.payload.Length > 0)
            {
                identity.OnUpdateVars(new NetworkReader(msg.payload), true);
            }
            identity.OnStartClient();
        }

        private static void OnObjectDestroy(NetworkMessage netMsg)
        {
            ObjectDestroyMessage msg = netMsg.ReadMessage<ObjectDestroyMessage>();
            NetworkIdentity identity;
            if (!s_NetworkScene.GetNetworkIdentity(msg.netId, out identity))
            {
                return;
            }
            identity.OnNetworkDestroy();
            // An object with no unspawn handler is always destroyed here. The engine instead
            // deactivates scene objects, the ones with a scene id, so they can spawn again.
            if (!NetworkScene.InvokeUnSpawnHandler(identity.assetId, identity.gameObject))
            {
                Object.Destroy(identity.gameObject);
            }
            identity.ResetState();
            s_NetworkScene.RemoveLocalObject(msg.netId);
        }
    }
}
