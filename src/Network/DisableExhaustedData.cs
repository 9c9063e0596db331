/*
 * A message with no payload. Serialize and Deserialize write and read nothing, so the message type
 * alone carries the meaning.
 */
using UnityEngine.Networking;

namespace Network
{
    public class DisableExhaustedData : BaseData
    {
		public const short MsgType = 1107;

		public static DisableExhaustedData Create()
        {
			return DataFactory.Create<DisableExhaustedData>();
        }

        public override void Deserialize(NetworkReader reader)
        {
        }

        public override void Serialize(NetworkWriter writer)
        {
        }
    }
}
