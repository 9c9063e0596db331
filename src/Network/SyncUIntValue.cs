/*
 * Syncs an int as a packed unsigned 32-bit value, cast to uint on write and back to int on read.
 */
using UnityEngine.Networking;

namespace Network
{
	public class SyncUIntValue : SyncValue<int>
	{
		public SyncUIntValue(int defaultValue, uint flag)
			: base(defaultValue, flag)
		{
		}

		protected override bool Equals(int left, int right)
		{
			return left == right;
		}

		public override void Serialize(NetworkWriter writer)
		{
			writer.WritePackedUInt32((uint)Value);
		}

		public override void Deserialize(NetworkReader reader)
		{
			Value = (int)reader.ReadPackedUInt32();
		}
	}
}
