/*
 * Reports damage to a destructible object by scene name, object id, health, damage amount and
 * position. Serialize and Deserialize use the same order (a string, then an int, a float, an int
 * and a Vector3), so any change to one side must be mirrored on the other.
 */
using UnityEngine.Networking;
using UnityEngine;

namespace Network
{
	public class DamageDestructibleData : BaseData
	{
		public const short MsgType = 1073;

		public string SceneName { get; private set; }
		public int Id { get; private set; }
		public float Health { get; private set; }
		public int Damage { get; private set; }
		public Vector3 Position { get; private set; }

		public static DamageDestructibleData Create(string sceneName, int id, float health, int damage, Vector3 position)
		{
			DamageDestructibleData result = DataFactory.Create<DamageDestructibleData>();

			result.SceneName = sceneName;
			result.Id = id;
			result.Health = health;
			result.Damage = damage;
			result.Position = position;

			return result;
		}

		public override void Deserialize(UnityEngine.Networking.NetworkReader reader)
		{
			SceneName = reader.ReadString();
			Id = reader.ReadInt32();
			// Health is a float and Damage an int, and both take 4 bytes. Swapping their reads
			// would therefore not shift the stream, but it would garble both values.
			Health = reader.ReadSingle();
			Damage = reader.ReadInt32();

			Position = reader.ReadVector3();
		}

		public override void Serialize(UnityEngine.Networking.NetworkWriter writer)
		{
			writer.Write(SceneName);
			writer.Write(Id);
			writer.Write(Health);
			writer.Write(Damage);

			writer.Write(Position);
		}

		public override string EventName
		{
			get
			{
				return "Connector.damageDestructible";
			}
		}
	}
}
