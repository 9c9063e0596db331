/*
 * Syncs a bool as one byte, 1 for true and 0 for false; on read, any nonzero byte counts as true.
 */
using UnityEngine.Networking;

namespace Network
{
	public class SyncBooleanValue : SyncValue<bool>
	{
		public SyncBooleanValue(bool defaultValue, uint flag)
			: base(defaultValue, flag)
		{
		}

		protected override bool Equals(bool left, bool right)
		{
			return left == right;
		}

		public override void Serialize(NetworkWriter writer)
		{
			writer.Write((byte)(Value ? 1 : 0));
		}

		public override void Deserialize(NetworkReader reader)
		{
			Value = 0 != reader.ReadByte();
		}
	}
}
