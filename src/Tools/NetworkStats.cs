/*
 * Collects per-message traffic counts and byte totals for a UNET NetworkClient and writes them to
 * text files. The constructor uses reflection to read private members of NetworkConnection,
 * ClientScene, NetworkBehaviour and NetworkIdentity. It then swaps the client's Rpc and
 * ObjectSpawn handlers for wrappers, which call the private handling methods and measure how far
 * each message moved the reader. SaveIn and SaveOut are called from outside with a type and a
 * size. PrintInfo then sums each table, logs it and writes one file per table.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Tools
{
    public class NetworkStats
    {
        /// <summary>
        /// Count starts at 0, but SaveInfo creates a record only right before adding to it, so
        /// every stored record has a Count of at least 1. That keeps the average in PrintInfo from
        /// dividing by zero.
        /// </summary>
        private class Record
        {
            public int Count { get; private set; }
            public int Size { get; private set; }

            public Record()
            {
            }

            public void Add(int size)
            {
                Count++;
                Size += size;
            }
        }

        private NetworkWriter _writer;

        /// <summary>
        /// Tallies keyed by message type for incoming and outgoing traffic, by RPC handler name for
        /// RPCs, and by the single key "spawn" for spawns.
        /// </summary>
        private Dictionary<Type, Record> _in = new Dictionary<Type, Record>();
        private Dictionary<Type, Record> _out = new Dictionary<Type, Record>();
        private Dictionary<string, Record> _rpc = new Dictionary<string, Record>();
        private Dictionary<string, Record> _spawn = new Dictionary<string, Record>();
        private Dictionary<string, Record> _newSpawn = new Dictionary<string, Record>();
        /// <summary>
        /// The private static network scene of ClientScene, used as the target instance for the
        /// GetNetworkIdentity call.
        /// </summary>
        private object _networkScene;

        private MethodInfo _getCmdHashHandlerName;
        private MethodInfo _handleRpc;
        private MethodInfo _getNetworkIdentity;
        private MethodInfo _onObjectSpawn;
        
        public NetworkStats(NetworkClient client)
        {
            var connection = client.connection;
	        var connectionType = typeof(NetworkConnection);
            // Members are looked up by their private names. GetField returns null for a missing
            // name, and the GetValue call that follows then throws.
            var fieldWriter = connectionType.GetField("m_Writer", BindingFlags.NonPublic | BindingFlags.Instance);
            _writer = fieldWriter.GetValue(connection) as NetworkWriter;
            
	        var scentType = typeof(ClientScene);
            var fieldNetworkScene = scentType.GetField("s_NetworkScene", BindingFlags.Static | BindingFlags.NonPublic);
            _networkScene = fieldNetworkScene.GetValue(null);
            _getCmdHashHandlerName = typeof(NetworkBehaviour).GetMethod("GetCmdHashHandlerName", BindingFlags.Static | BindingFlags.NonPublic);
            _handleRpc = typeof(NetworkIdentity).GetMethod("HandleRPC", BindingFlags.NonPublic | BindingFlags.Instance);
            _getNetworkIdentity = _networkScene.GetType().GetMethod("GetNetworkIdentity", BindingFlags.NonPublic | BindingFlags.Instance);
            _onObjectSpawn = typeof(ClientScene).GetMethod("OnObjectSpawn", BindingFlags.Static | BindingFlags.NonPublic);
            
			// Replaces entries in the client's handler table, so the two wrappers below run
			// instead of the handlers registered before.
			OverrideHandler(client, MsgType.Rpc, OnRPCMessage);
            OverrideHandler(client, MsgType.ObjectSpawn, OnObjectSpawn);
            
            Network.UnitState.Clear();
        }

        public void SaveIn(Type type, int size)
        {
            SaveInfo(type, _in, size);
        }
        
        public void SaveOut(Type type, int size)
        {
            SaveInfo(type, _out, size);
        }

        public void PrintInfo()
        {
            PrintInfo(_in, "network-in.txt");
            PrintInfo(_out, "network-out.txt");
            PrintInfo(_rpc, "network-rpc.txt");
            PrintInfo(_spawn, "network-spawn.txt");
            PrintInfo(_newSpawn, "network-new-spawn.txt");
            Network.UnitState.PrintStats("unit-state.txt");
        }

        /// <summary>
        /// Reaches through the client's m_MessageHandlers object to its m_MsgHandlers dictionary.
        /// The indexer assignment adds the handler or replaces the existing one.
        /// </summary>
        private void OverrideHandler(NetworkClient client, short msgType, NetworkMessageDelegate handler)
        {
            var clientType = typeof(NetworkClient);
            var messageHandlerField = clientType.GetField("m_MessageHandlers", BindingFlags.NonPublic | BindingFlags.Instance);
            var messageHandlerObj = messageHandlerField.GetValue(client);
            
            var handlerType = messageHandlerObj.GetType();
            var msgHandlerField = handlerType.GetField("m_MsgHandlers", BindingFlags.NonPublic | BindingFlags.Instance);
            var msgHandlers = msgHandlerField.GetValue(messageHandlerObj) as Dictionary<short, NetworkMessageDelegate>;
            msgHandlers[msgType] = handler;   
        }

        void OnRPCMessage(NetworkMessage netMsg)
        {
            // The start position is recorded so the bytes consumed by the whole message can be
            // measured.
            var startPosition = netMsg.reader.Position;
            
            // The hash and network id are read in this order. HandleRpc then reads the remaining
            // payload from the same reader.
            var cmdHash = (int)netMsg.reader.ReadPackedUInt32();
            NetworkInstanceId netId = netMsg.reader.ReadNetworkId();
            var cmdHandlerName = GetCmdHashHandlerName(cmdHash);
            
            if (LogFilter.logDebug) { Debug.Log("ClientScene::OnRPCMessage hash:" + cmdHash + " netId:" + netId); }
            NetworkIdentity uv;
            if (GetNetworkidentity(netId, out uv))
            {
                HandleRpc(uv, cmdHash, netMsg.reader);
            }
            else if (LogFilter.logWarn)
            {
                Debug.LogWarningFormat("Could not find target object with netId:{0} for RPC call {1}", netId, cmdHandlerName);
            }
            
            // The size covers the header plus whatever HandleRpc read. For example, a 5-byte
            // header with a 12-byte payload gives 17; when no target is found, only the header is
            // counted.
            var messageSize = netMsg.reader.Position - startPosition;
            SaveInfo(cmdHandlerName, _rpc, (int)messageSize);
        }

        void OnObjectSpawn(NetworkMessage netMsg)
        {
            var startPosition = netMsg.reader.Position;
            // Passes the message to ClientScene's private spawn handler, then counts the bytes it
            // read. All spawns share one key.
            _onObjectSpawn.Invoke(null, new object[] { netMsg });
            var messageSize = netMsg.reader.Position - startPosition;
            SaveInfo("spawn", _spawn, (int)messageSize);
        }
        
        private string GetCmdHashHandlerName(int cmdHadh)
        {
            return _getCmdHashHandlerName.Invoke(null, new object[] { cmdHadh }).ToString();
        }

        private void HandleRpc(NetworkIdentity uv, int cmdHash, NetworkReader reader)
        {
            _handleRpc.Invoke(uv, new object[] { cmdHash, reader });
        }

        private bool GetNetworkidentity(NetworkInstanceId netId, out NetworkIdentity uv)
        {
            uv = null;
            // Reflection copies the out argument back into the array, so the identity is read from
            // data[1] after Invoke.
            var data = new object[] { netId, uv };
            var ret = _getNetworkIdentity.Invoke(_networkScene, data);
            uv = data[1] as NetworkIdentity;
            return Convert.ToBoolean(ret);
        }

        private void SaveInfo<T>(T key, Dictionary<T, Record> records, int size)
        {
            // The first sighting of a key creates its record.
            if (!records.ContainsKey(key))
                records.Add(key, new Record());
            records[key].Add(size);
        }

        private void PrintInfo<T>(Dictionary<T, Record> records, string filename)
        {
            var sb = new StringBuilder();
            var all = 0;
            foreach (var key in records.Keys)
            {
                var record = records[key];
                var count = record.Count;
                var size = record.Size;
                all += size;
                // The average uses integer division, so a size of 17 over a count of 2 prints 8.
                sb.AppendFormat("Message type : {0} count: {1} size: {2} average: {3}", key, count, size, size / count);
                sb.AppendLine();
            }
            sb.AppendFormat("All: {0}", all);
            
            Debug.Log(string.Format("<color=green>{0}</color>", sb));
            // The file goes under Application.dataPath and overwrites any earlier file with the
            // same name.
            System.IO.File.WriteAllText(Application.dataPath + "/" + filename, sb.ToString());
        }

    }
}
