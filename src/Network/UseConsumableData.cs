/*
 * Sends the use of a consumable item: its id and kind, and for aimed items a target point and a
 * target id. Every field is always written, so an untargeted use still sends a zero vector and an
 * empty string, and the reader takes them in the same order.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// The player uses a consumable item, at a point and on a unit when it is aimed.
    /// </summary>
    public class UseConsumableData : BaseData
    {
        public const short MsgType = 1088;

        public int ItemId { get; private set; }
        public ConsumableType Type { get; private set; }
        public Vector3 Target { get; private set; }
        public string TargetId { get; private set; }

        public static UseConsumableData Create(int itemId, ConsumableType type)
        {
            // An untargeted use gets Vector3.zero and an empty id, so Serialize never meets an
            // unset target.
            return Create(itemId, type, Vector3.zero, string.Empty);
        }

        public static UseConsumableData Create(int itemId, ConsumableType type, Vector3 target, string targetId = "")
        {
            var data = DataFactory.Create<UseConsumableData>();
            data.ItemId = itemId;
            data.Type = type;
            data.Target = target;
            data.TargetId = targetId;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            ItemId = reader.ReadInt32();
            // The kind travels as one byte.
            Type = (ConsumableType)reader.ReadByte();
            Target = reader.ReadVector3();
            TargetId = reader.ReadString();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(ItemId);
            writer.Write((byte)Type);
            writer.Write(Target);
            writer.Write(TargetId);
        }
    }
}
