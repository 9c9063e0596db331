/*
 * Reports a shot from the player's weapon and carries only its WeaponKinds value.
 */
using ServerData;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// The player's weapon fired.
    /// </summary>
    public class ShootData : BaseData
    {
        public const short MsgType = 1010;

        public WeaponKinds Type { get; private set; }

        public static ShootData Create(WeaponKinds type)
        {
            var data = DataFactory.Create<ShootData>();
            data.Type = type;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            // The weapon kind travels as an Int32 and is cast back, mirroring the int cast in
            // Serialize. Any integer read is accepted as a WeaponKinds value.
            Type = (WeaponKinds)reader.ReadInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write((int)Type);
        }

        public override string EventName
        {
            get { return Connector.EVENT_SHOOT; }
        }
    }
}
