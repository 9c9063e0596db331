using System;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// State of a synced object, written by the object itself. Only the fields in the flag mask are
    /// in it. The state is written to a buffer at once, so a receiver in the same process reads it
    /// like a remote one.
    /// </summary>
    public class SyncStateData : BaseData
    {
        public const short MsgType = 2018;

        private byte[] _bytes = new byte[0];

        public uint NetId { get; private set; }

        /// <summary>
        /// Reader over the state bytes, for the object's Deserialize.
        /// </summary>
        public NetworkReader Reader
        {
            get { return new NetworkReader(_bytes); }
        }

        public static SyncStateData Create(uint netId, ISyncState state, uint flag)
        {
            var data = DataFactory.Create<SyncStateData>();
            data.SetState(netId, writer => state.Serialize(writer, flag));
            return data;
        }

        protected void SetState(uint netId, Action<NetworkWriter> serialize)
        {
            NetId = netId;
            var writer = new NetworkWriter();
            serialize(writer);
            _bytes = writer.ToArray();
        }

        public override void Deserialize(NetworkReader reader)
        {
            NetId = reader.ReadPackedUInt32();
            _bytes = reader.ReadBytesAndSize();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32(NetId);
            writer.WriteBytesAndSize(_bytes, _bytes.Length);
        }

        public override string EventName
        {
            get { return "SyncStateData.syncState"; }
        }
    }
}
