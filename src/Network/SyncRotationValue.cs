/*
 * Syncs a rotation through CompressedQuaternion, which also decides equality, so updates that
 * differ only within its compression leave the value unchanged and not dirty.
 */
using GamePlay.Sync;
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
	public class SyncRotationValue : SyncValue<Quaternion>
	{
		public SyncRotationValue(Quaternion defaultValue, uint flag)
			: base(defaultValue, flag)
		{
		}

		protected override bool Equals(Quaternion left, Quaternion right)
		{
			return CompressedQuaternion.Equals(new CompressedQuaternion(left), new CompressedQuaternion(right));
		}

		public override void Serialize(NetworkWriter writer)
		{
			CompressedQuaternion.Serialize(writer, Value);
		}

		public override void Deserialize(NetworkReader reader)
		{
			// Identity is the starting value passed to Deserialize by reference.
			var rotation = Quaternion.identity;
			CompressedQuaternion.Deserialize(reader, ref rotation);
			Value = rotation;
		}
	}
}
