/*
 * Tells a client which unit is a player's own at start: the player id, start rotation, group id
 * and fight mode. Create fills them on the sending side, Deserialize reads them back field by
 * field, and the connector's unit init event is raised for them.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Tells the client which unit is the player's own, with its start rotation, group and the
    /// fight mode.
    /// </summary>
    public class UnitData : BaseData
    {
        public const short MsgType = 1066;

        public string PlayerId { get; private set; }
        public Quaternion Rotation { get; private set; }
        public int GroupId { get; private set; }
        public GameMode GameMode { get; private set; }

        public static UnitData Create(string playerId, Quaternion rotation, int groupId, GameMode gameMode)
        {
            var data = DataFactory.Create<UnitData>();
            data.PlayerId = playerId;
            data.Rotation = rotation;
            data.GroupId = groupId;
            data.GameMode = gameMode;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            PlayerId = reader.ReadString();
            Rotation = reader.ReadQuaternion();
            GroupId = reader.ReadInt32();
            // The mode travels as one byte, so this cast and the byte cast in Serialize must stay
            // paired; an enum value above 255 would not fit.
            GameMode = (GameMode)reader.ReadByte();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(PlayerId);
            writer.Write(Rotation);
            writer.Write(GroupId);
            writer.Write((byte)GameMode);
        }

        public override string EventName
        {
            get { return Connector.EVENT_UNIT_INIT; }
        }
    }
}
