/*
 * Network message 1113 that carries a unit id and a boolean state. It is built through Create and
 * raised under the CameraTarget change-target event name.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
	public class CameraTargetData : BaseData
	{
		public const short MsgType = 1113;

		public override short MessageType
		{
			get { return MsgType; }
		}

		public string UnitId { get; private set; }
		public bool State { get; private set; }

		public override string EventName { get { return "CameraTarget.eventChangeTarget"; } }

		public static CameraTargetData Create(string unitId, bool state)
		{
			var data = DataFactory.Create<CameraTargetData>();
			data.UnitId = unitId;
			data.State = state;
			return data;
		}

		/// <summary>
		/// Reads the fields in the same order Serialize writes them, string then boolean; changing
		/// one order without the other misreads the stream.
		/// </summary>
		public override void Deserialize(NetworkReader reader)
		{
			UnitId = reader.ReadString();
			State = reader.ReadBoolean();
		}

		public override void Serialize(NetworkWriter writer)
		{
			writer.Write(UnitId);
			writer.Write(State);
		}
	}
}
