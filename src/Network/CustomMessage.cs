/*
 * Wraps any BaseData payload in a Unity MessageBase so it can be sent. Reading and writing are
 * delegated to the payload, and the wrapper records where its bytes started in the stream and how
 * many there were.
 */
namespace Network
{
	using UnityEngine.Networking;

	public class CustomMessage<T> : MessageBase where T : BaseData, new()
	{
		/// <summary>
		/// The receiving path uses this constructor: it creates an empty payload through
		/// DataFactory so that Deserialize has an object to fill.
		/// </summary>
		public CustomMessage()
		{
			Data = DataFactory.Create<T>();
		}

		public CustomMessage(T data)
		{
			Data = data;
		}

		public T Data { get; private set; }
		public int StartPosition { get; private set; }
		public int Size { get; private set; }
		public int Lattency { get; set; }

		public override void Serialize(NetworkWriter writer)
		{
			StartPosition = writer.Position;
			Data.Serialize(writer);
			// Size is the byte count of the payload, taken as the change in writer position. For
			// example, a move from position 10 to 17 gives 7.
			Size = writer.Position - StartPosition;
		}

		public override void Deserialize(NetworkReader reader)
		{
			StartPosition = (int)reader.Position;
			Data.Deserialize(reader);
			Size = (int)(reader.Position - StartPosition);
		}
	}
}
