/*
 * Carries the fight id, auth key and connection state for a connect message. The two-argument
 * Create sets the state to ConnectState.Connecting.
 */
using UnityEngine.Networking;

namespace Network
{
    public class ConnectData : BaseData
    {
        public const short MsgType = 1001;

        public string FightId { get; private set; }

        public string AuthKey { get; private set; }

        public ConnectState State { get; private set; }

        public static ConnectData Create(string fightId, string authKey, ConnectState state)
        {
            ConnectData result = DataFactory.Create<ConnectData>();
            result.FightId = fightId;
            result.AuthKey = authKey;
            result.State = state;

            return result;
        }

        public static ConnectData Create(string fightId, string authKey)
        {
            return Create(fightId, authKey, ConnectState.Connecting);
        }

        public override void Deserialize(NetworkReader reader)
        {
            FightId = reader.ReadString();
            AuthKey = reader.ReadString();
            // State travels as a single byte, so ConnectState values must fit 0 to 255. It is read
            // after both strings, matching the order Serialize writes.
            State = (ConnectState) reader.ReadByte();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(FightId);
            writer.Write(AuthKey);
            writer.Write((byte)State);
        }
    }
}
