/*
 * Sets the freeze state of a grenade trail, identified by a network id. The id is sent as a packed
 * unsigned integer, followed by one state byte.
 */
using UnityEngine.Networking;
namespace Network
{
	public class GrenadeFreezeTrailData : BaseData
	{
		public const short MsgType = 2013;
		public bool IsFreeze
		{
			// Only a byte of exactly 1 counts as frozen, so any other value read from the wire
			// gives false.
			get { return _isFreeze == 1; }
			set
			{
				_isFreeze = (byte)(value ? 1 : 0);
			}
		}

		public uint NetId { get; set; }

		/// <summary>
		/// This backing byte is what gets written. The setter maps true to 1 and false to 0 before
		/// sending.
		/// </summary>
		private byte _isFreeze;


		public static GrenadeFreezeTrailData Create(uint netId, bool isFreeze)
		{
			var data = DataFactory.Create<GrenadeFreezeTrailData>();
			data.IsFreeze = isFreeze;
			data.NetId = netId;
			return data;
		}

		public override void Deserialize(NetworkReader reader)
		{
			NetId = reader.ReadPackedUInt32();
			_isFreeze = reader.ReadByte();
		}

		public override void Serialize(NetworkWriter writer)
		{
			writer.WritePackedUInt32(NetId);
			writer.Write(_isFreeze);
		}

		public override string EventName
		{
			get
			{
				return "Grenade.Freeze";
			}
		}
	}
}
