/*
 * Reports the ammo state of one weapon slot: the slot index, the current ammo and the capacity,
 * all sent as packed unsigned integers.
 */
using UnityEngine.Networking;

namespace Network
{
    public class AmmoCountData : BaseData
    {
        public const short MsgType = 1048;

        public override short MessageType { get { return AmmoCountData.MsgType; } }

        public int WeaponIndex { get; private set; }

        public int Ammo { get; private set; }

        public int Capacity { get; private set; }

        public AmmoCountData() { }

        /// <summary>
        /// Copies Ammo and Capacity from the weapon at call time, so later changes to the weapon
        /// need a new message.
        /// </summary>
        public static AmmoCountData Create(int weaponIndex, Weapon weapon)
        {
            var instance = DataFactory.Create<AmmoCountData>();
            instance.WeaponIndex = weaponIndex;
            instance.Ammo = weapon.Ammo;
            instance.Capacity = weapon.Capacity;

            return instance;
        }

        public override void Deserialize(NetworkReader reader)
        {
            // Packed values are cast back to int, so counts are expected to be non-negative.
            WeaponIndex = (int)reader.ReadPackedUInt32();
            Ammo = (int)reader.ReadPackedUInt32();
            Capacity = (int)reader.ReadPackedUInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((uint)WeaponIndex);
            writer.WritePackedUInt32((uint)Ammo);
            writer.WritePackedUInt32((uint)Capacity);
        }

        public override string EventName
        {
            get
            {
                return "Connector.ammoCountChanged";
            }
        }
    }
}
