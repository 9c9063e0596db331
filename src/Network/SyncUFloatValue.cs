/*
 * Syncs a float as a packed integer equal to the value times the scale, truncated, and uses the
 * same quantization for equality. With the default scale of 1000, 1.2345 is sent as 1234 and read
 * back as 1.234, and 1.2341 counts as equal to 1.2349.
 */
using UnityEngine.Networking;
namespace Network
{
	public class SyncUFloatValue : SyncValue<float>
	{
		private float _scale;

		public SyncUFloatValue(float defaultValue, uint flag, float scale = 1000.0f) : base(defaultValue, flag)
		{
			_scale = scale;
		}

		protected override bool Equals(float left, float right)
		{
			return GetQuantization(left) == GetQuantization(right);
		}

		private ulong GetQuantization(float value)
		{
			return (ulong)(value * _scale);
		}

		public override void Serialize(NetworkWriter writer)
		{
			writer.WritePackedUInt64(GetQuantization(Value));
		}

		public override void Deserialize(NetworkReader reader)
		{
			Value = reader.ReadPackedUInt64() / _scale;
		}
	}
}
