/*
 * Asks for a destructible object to be destroyed, identified by an id and an index. Both are sent
 * as fixed 32-bit integers, with Id first.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
	public class DestroyDestructibleData : BaseData
	{
		public const short MsgType = 1038;

		public int Id { get; private set; }
		public int Index { get; private set; }

		public static DestroyDestructibleData Create(int id, int index)
		{
			DestroyDestructibleData result = DataFactory.Create<DestroyDestructibleData>();
			result.Id = id;
			result.Index = index;

			return result;
		}

		/// <summary>
		/// Id and Index have the same type, so swapping the read order would not fail but would
		/// silently exchange the two values.
		/// </summary>
		public override void Deserialize(UnityEngine.Networking.NetworkReader reader)
		{
			Id = reader.ReadInt32();
			Index = reader.ReadInt32();
		}

		public override void Serialize(UnityEngine.Networking.NetworkWriter writer)
		{
			writer.Write(Id);
			writer.Write(Index);
		}

		public override string EventName
		{
			get
			{
				return "Connector.destroyDestructible";
			}
		}
	}
}
