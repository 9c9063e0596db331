/*
 * Tells others whether a player is aiming a grenade. It sends an aiming flag as a boolean,
 * followed by the player id.
 */
using UnityEngine.Networking;

namespace Network
{
	public class GrenadeAimingData : BaseData
	{
		public const short MsgType = 1065;
		public bool Enabled { get; set; }
		public string PlayerId { get; private set; }

		public static GrenadeAimingData Create(bool enabled, string id)
		{
			var data = DataFactory.Create<GrenadeAimingData>();
			data.Enabled = enabled;
			data.PlayerId = id;
			return data;
		}

		/// <summary>
		/// The flag comes first on the wire. Reading the string first would misread the flag byte
		/// as part of the string.
		/// </summary>
		public override void Deserialize(NetworkReader reader)
		{
			Enabled = reader.ReadBoolean();
			PlayerId = reader.ReadString();
		}

		public override void Serialize(NetworkWriter writer)
		{
			writer.Write(Enabled);
			writer.Write(PlayerId);
		}

		public override string EventName
		{
			get
			{
				return "Connector.grenadeAiming";
			}
		}
	}
}
