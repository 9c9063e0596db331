/*
 * Confirms a state by a 16-bit index and a float timestamp, written in that order.
 */
namespace Network
{
    using UnityEngine.Networking;

    public class ConfirmStateData : BaseData
    {
        public const short MsgType = 1049;

        public short Index { get; private set; }
        public float Timestamp { get; private set; }

        public static ConfirmStateData Create(short index, float timestamp)
        {
            ConfirmStateData result = DataFactory.Create<ConfirmStateData>();
            result.Index = index;
            result.Timestamp = timestamp;
            return result;
        }

        public override void Deserialize(NetworkReader reader)
        {
            // Index is read as Int16 to match Serialize writing the short property, so it takes 2
            // bytes on the wire and must stay within -32768 to 32767.
            Index = reader.ReadInt16();
            Timestamp = reader.ReadSingle();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Index);
            writer.Write(Timestamp);
        }
    }
}
