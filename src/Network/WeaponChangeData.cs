/*
 * Carries a weapon switch. The client sends an empty request built by the parameterless Create,
 * and the full form names the weapon slot and kind. Both forms write the same two ints and raise
 * the connector's weapon change event.
 */
using ServerData;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// The player's current weapon: its slot and kind.
    /// </summary>
    public class WeaponChangeData : BaseData
    {
        public const short MsgType = 1016;

        public int WeaponIndex { get; private set; }
        public WeaponKinds Type { get; private set; }

        /// <summary>
        /// The client's request to switch to the other weapon.
        /// </summary>
        public static WeaponChangeData Create()
        {
            // Index and kind stay at their zero defaults and are still written.
            return DataFactory.Create<WeaponChangeData>();
        }

        public static WeaponChangeData Create(int weaponIndex, WeaponKinds type)
        {
            var data = DataFactory.Create<WeaponChangeData>();
            data.WeaponIndex = weaponIndex;
            data.Type = type;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            WeaponIndex = reader.ReadInt32();
            Type = (WeaponKinds)reader.ReadInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(WeaponIndex);
            writer.Write((int)Type);
        }

        public override string EventName
        {
            get { return Connector.EVENT_WEAPON_CHANGE; }
        }
    }
}
