/*
 * Network message with type 1112 and an empty payload: Serialize and Deserialize write and read
 * nothing, so only the type is sent.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
	public class AbilityData : BaseData
	{
		public const short MsgType = 1112;

		public override short MessageType
		{
			get { return MsgType; }
		}

		public static AbilityData Create()
		{
			return DataFactory.Create<AbilityData>();
		}

		public override void Deserialize(NetworkReader reader)
		{
		}

		public override void Serialize(NetworkWriter writer)
		{
		}
	}
}
