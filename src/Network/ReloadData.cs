/*
 * Announces that a weapon starts reloading: the weapon slot, a time value, the full reload time
 * and the weapon kind. Create fills the fields, and the serialization methods keep one fixed field
 * order.
 */
using ServerData;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Start of a reload: weapon slot, time left and the full reload time.
    /// </summary>
    public class ReloadData : BaseData
    {
        public const short MsgType = 1018;

        public int WeaponIndex { get; private set; }
        /// <summary>
        /// Time and ReloadTime are separate floats, so the receiver gets the sent time value and
        /// also the full length of the reload.
        /// </summary>
        public float Time { get; private set; }
        public float ReloadTime { get; private set; }
        public WeaponKinds Type { get; private set; }

        public static ReloadData Create(int weaponIndex, float time, float reloadTime, WeaponKinds type)
        {
            var data = DataFactory.Create<ReloadData>();
            data.WeaponIndex = weaponIndex;
            data.Time = time;
            data.ReloadTime = reloadTime;
            data.Type = type;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            WeaponIndex = reader.ReadInt32();
            Time = reader.ReadSingle();
            ReloadTime = reader.ReadSingle();
            // The weapon kind travels as an Int32 and is cast back to WeaponKinds, matching the
            // int cast in Serialize.
            Type = (WeaponKinds)reader.ReadInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(WeaponIndex);
            writer.Write(Time);
            writer.Write(ReloadTime);
            writer.Write((int)Type);
        }

        public override string EventName
        {
            get { return Connector.EVENT_START_RELOAD; }
        }
    }
}
