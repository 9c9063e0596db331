/*
 * Reads and writes compressed quaternions and vectors for Unity networking, writing each field as
 * a packed 32-bit unsigned integer in a fixed order that the matching read follows.
 */
using GamePlay.Sync;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;

namespace Unity
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class GeneratedNetworkCode
	{
		public static CompressedQuaternion _ReadCompressedQuaternion_None(NetworkReader reader)
		{
			return new CompressedQuaternion
			{
				Data = reader.ReadPackedUInt32()
			};
		}

		public static void _WriteCompressedQuaternion_None(NetworkWriter writer, CompressedQuaternion value)
		{
			writer.WritePackedUInt32(value.Data);
		}

		public static CompressedVector _ReadCompressedVector_None(NetworkReader reader)
		{
			return new CompressedVector
			{
				x = (short)reader.ReadPackedUInt32(),
				y = (short)reader.ReadPackedUInt32(),
				z = (short)reader.ReadPackedUInt32()
			};
		}

		public static void _WriteCompressedVector_None(NetworkWriter writer, CompressedVector value)
		{
			// Negative shorts become large uints: for example, -1 is written as 4294967295 and
			// cast back to -1 on read.
			writer.WritePackedUInt32((uint)value.x);
			writer.WritePackedUInt32((uint)value.y);
			writer.WritePackedUInt32((uint)value.z);
		}
	}
}
