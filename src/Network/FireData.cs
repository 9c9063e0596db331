/*
 * Sends the fire button state and a weapon index packed together into one byte.
 */
using UnityEngine.Networking;

namespace Network
{
    public class FireData : BaseData
    {
        public const short MsgType = 1039;

        public bool Pressed { get; private set; }

		public int WeaponIndex { get; private set; }

        public static FireData Create(bool pressed)
        {
            FireData result = DataFactory.Create<FireData>();
            result.Pressed = pressed;
            return result;
        }

		public static FireData Create(bool pressed, int weaponIndex)
		{
			FireData result = DataFactory.Create<FireData>();
			result.Pressed = pressed;
			result.WeaponIndex = weaponIndex;
			return result;
		}

        public override void Deserialize(NetworkReader reader)
        {
			// Bit 0 holds Pressed and bits 1 to 7 hold the weapon index. For example, a byte of 7
			// gives pressed true and index 3.
			byte values = reader.ReadByte();

			Pressed = (values & 1) != 0;
			WeaponIndex = values >> 1;
        }

        public override void Serialize(NetworkWriter writer)
        {
			byte values = (byte)(Pressed ? 1 : 0);
			// The shift leaves room for indexes 0 to 127 only. Any higher bits are cut off by the
			// byte cast.
			values |= (byte)(WeaponIndex << 1);

			writer.Write(values);
        }
    }
}
