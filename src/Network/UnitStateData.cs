using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// State of a unit, written by its UnitState. Only the fields in the flag mask are in it. The
    /// state is written to a buffer at once, so a receiver in the same process reads it like a
    /// remote one.
    /// </summary>
    public class UnitStateData : BaseData
    {
        public const short MsgType = 2002;

        private byte[] _bytes = new byte[0];

        public uint NetId { get; private set; }

        /// <summary>
        /// Reader over the state bytes, for the object's Deserialize.
        /// </summary>
        public NetworkReader Reader
        {
            get { return new NetworkReader(_bytes); }
        }

        public static UnitStateData Create(uint netId, UnitState state, uint flag)
        {
            var data = DataFactory.Create<UnitStateData>();
            data.NetId = netId;
            var writer = new NetworkWriter();
            state.Serialize(writer, flag);
            data._bytes = writer.ToArray();
            return data;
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
            get { return "UnitStateData.unitState"; }
        }
    }
}
