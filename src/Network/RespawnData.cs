/*
 * Carries a respawn for one player, with an optional reviver id and an invulnerability flag. The
 * shorter Create overloads chain into the three-argument one, which fills missing ids with empty
 * strings and the flag with false.
 */
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// A player comes back to the fight. The client sends it to ask for a resurrection, the
    /// server broadcasts it once the player lives again.
    /// </summary>
    public class RespawnData : BaseData
    {
        public const short MsgType = 1050;

        public string PlayerId { get; private set; }
        public string ReviverId { get; private set; }
        public bool Invulnerable { get; private set; }

        public static RespawnData Create()
        {
            // The parameterless form also leaves PlayerId empty.
            return Create(string.Empty);
        }

        public static RespawnData Create(string playerId)
        {
            return Create(playerId, string.Empty, false);
        }

        /// <summary>
        /// All overloads end here, so this is the one place where a RespawnData gets its values.
        /// </summary>
        public static RespawnData Create(string playerId, string reviverId, bool invulnerable)
        {
            var data = DataFactory.Create<RespawnData>();
            data.PlayerId = playerId;
            data.ReviverId = reviverId;
            data.Invulnerable = invulnerable;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            PlayerId = reader.ReadString();
            ReviverId = reader.ReadString();
            // Fields are read as string, string, boolean, the same order Serialize writes them.
            Invulnerable = reader.ReadBoolean();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(PlayerId);
            writer.Write(ReviverId);
            writer.Write(Invulnerable);
        }

        public override string EventName
        {
            get { return Connector.EVENT_RESPAWN; }
        }
    }
}
