/*
 * Asks clients to play one weapon sound on the unit with a given net id. The id goes out packed
 * and the sound as a full int, and the message raises its own named event on arrival.
 */
using GamePlay.Audio;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Plays a weapon sound on the unit with the given net id.
    /// </summary>
    public class UnitPlayWeaponSoundData : BaseData
    {
        public const short MsgType = 2003;

        public uint NetId { get; private set; }
        public WeaponSounds Sound { get; private set; }

        public static UnitPlayWeaponSoundData Create(uint netId, WeaponSounds sound)
        {
            var data = DataFactory.Create<UnitPlayWeaponSoundData>();
            data.NetId = netId;
            data.Sound = sound;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            NetId = reader.ReadPackedUInt32();
            // The sound enum crosses as a 32-bit int and is cast back here.
            Sound = (WeaponSounds)reader.ReadInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32(NetId);
            writer.Write((int)Sound);
        }

        public override string EventName
        {
            get { return "UnitPlayWeaponSoundData.playWeaponSound"; }
        }
    }
}
