/*
 * Like the other empty messages, this one has no payload. Both serialization methods are empty, so
 * the message type alone tells the receiver what happened.
 */
using UnityEngine.Networking;

namespace Network
{
    public class EnableExhaustedData : BaseData
    {
		public const short MsgType = 1106;

		public static EnableExhaustedData Create()
        {
			return DataFactory.Create<EnableExhaustedData>();
        }

        public override void Deserialize(NetworkReader reader)
        {
        }

        public override void Serialize(NetworkWriter writer)
        {
        }
    }
}
