/*
 * Announces the start of a fight with its game mode, local game type, base fight id, weapon kind
 * and fight index. Create sets all five values, and the serialization methods carry them in one
 * fixed order.
 */
using ServerData;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// The fight starts: its mode and kind, the base fight it belongs to, the player's weapon and
    /// the index of the fight in its mission.
    /// </summary>
    public class StartGameData : BaseData
    {
        public const short MsgType = 1004;

        public GameMode GameMode { get; private set; }
        public LocalGameType GameType { get; private set; }
        public int BaseFightId { get; private set; }
        public WeaponKinds WeaponType { get; private set; }
        public int FightIndex { get; private set; }

        public static StartGameData Create(GameMode gameMode, LocalGameType gameType, int baseFightId, WeaponKinds weaponType, int fightIndex)
        {
            var data = DataFactory.Create<StartGameData>();
            data.GameMode = gameMode;
            data.GameType = gameType;
            data.BaseFightId = baseFightId;
            data.WeaponType = weaponType;
            data.FightIndex = fightIndex;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            // Mode and type travel as single bytes while the weapon kind uses an Int32, so the
            // first two enums must keep their values within 0 to 255 to survive the casts.
            GameMode = (GameMode)reader.ReadByte();
            GameType = (LocalGameType)reader.ReadByte();
            // Reads must follow the sequence Serialize uses: two bytes, then three Int32 values. A
            // mismatch shifts every later field.
            BaseFightId = reader.ReadInt32();
            WeaponType = (WeaponKinds)reader.ReadInt32();
            FightIndex = reader.ReadInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write((byte)GameMode);
            writer.Write((byte)GameType);
            writer.Write(BaseFightId);
            writer.Write((int)WeaponType);
            writer.Write(FightIndex);
        }

        public override string EventName
        {
            get { return Connector.EVENT_START_GAME; }
        }
    }
}
