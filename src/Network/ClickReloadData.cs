/*
 * Reports the result of a reload click as a ReloadIndicator.ReloadResult. The value is cast to int
 * on write and back to the enum on read, so any integer that is read is accepted as a result.
 */
using UnityEngine.Networking;

namespace Network
{
	public class ClickReloadData : BaseData
	{
		public const short MsgType = 1030;

		public override string EventName
		{
			get
			{
				return "Connector.reloadResult";
			}
		}

		public ReloadIndicator.ReloadResult Result { get; private set; }

		public static ClickReloadData Create(ReloadIndicator.ReloadResult result)
		{
			ClickReloadData data = DataFactory.Create<ClickReloadData>();
			data.Result = result;
			return data;
		}

		public override void Deserialize(NetworkReader reader)
		{
			Result = (ReloadIndicator.ReloadResult)reader.ReadInt32();
		}

		public override void Serialize(NetworkWriter writer)
		{
			writer.Write((int)Result); 
		}
	}
}
