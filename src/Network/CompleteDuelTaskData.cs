/*
 * Network message 2022 with no payload, raised under the Connector complete-duel-task event name;
 * Serialize and Deserialize write and read nothing.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
	public class CompleteDuelTaskData : BaseData
	{
		public const short MsgType = 2022;

		public override short MessageType { get { return MsgType; } }

		public override string EventName { get { return "Connector.onCompleteDuelTask"; } }

		public static CompleteDuelTaskData Create()
		{
			return DataFactory.Create<CompleteDuelTaskData>();
		}

		public override void Serialize(NetworkWriter writer)
		{
		}

		public override void Deserialize(NetworkReader reader)
		{
		}
	}
}
