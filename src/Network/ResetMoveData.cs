/*
 * Builds a movement reset for one player from the live scene: a value, whether he is an ally, his
 * unit's position, and the id and transform of the map point of his current slot. Create reads the
 * player's unit and slot, and Serialize and Deserialize carry the six fields in one matching
 * order.
 */
using Network.Client;
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Puts the player's movement back on the map point he stands on, e.g. at the start of a
    /// fight.
    /// </summary>
    public class ResetMoveData : BaseData
    {
        public const short MsgType = 1108;

        public float Value { get; private set; }
        public int PointId { get; private set; }
        public Vector3 PointPosition { get; private set; }
        public Quaternion PointRotation { get; private set; }
        public Vector3 Position { get; private set; }
        public bool IsAlly { get; private set; }

        public static ResetMoveData Create(float value, Player player)
        {
            var data = DataFactory.Create<ResetMoveData>();
            data.Value = value;
            data.IsAlly = player.Type == Player.PlayerType.Ally;
            // When the player has no current unit, Position keeps its default, the zero vector.
            if (player.CurrentUnit != null)
            {
                data.Position = player.CurrentUnit.transform.position;
            }
            var slot = player.CurrentSlot;
            // When the player has no current slot, PointId, PointPosition and PointRotation keep
            // their defaults, so the receiver gets point id 0 and an all-zero quaternion.
            if (slot != null)
            {
                data.PointId = slot.Point.Id;
                data.PointPosition = slot.Point.transform.position;
                data.PointRotation = slot.Point.transform.rotation;
            }
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            Value = reader.ReadSingle();
            PointId = reader.ReadInt32();
            PointPosition = reader.ReadVector3();
            // The rotation is read as a full quaternion, matching writer.Write(Quaternion) in
            // Serialize.
            PointRotation = reader.ReadQuaternion();
            Position = reader.ReadVector3();
            IsAlly = reader.ReadBoolean();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Value);
            writer.Write(PointId);
            writer.Write(PointPosition);
            writer.Write(PointRotation);
            writer.Write(Position);
            writer.Write(IsAlly);
        }

        public override string EventName
        {
            get { return Client.Movement.PlayerMovementController.EVENT_RESET; }
        }
    }
}
