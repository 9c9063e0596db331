/*
 * Carries the index of a declined move. It is raised under the
 * PlayerMovementController.DeclineMove event name rather than a Connector one.
 */
using UnityEngine.Networking;

namespace Network
{
    public class DeclineMoveData : BaseData
    {
		public const short MsgType = 1106;
        public int Index { get; private set; }

        public static DeclineMoveData Create(int index)
        {
			DeclineMoveData data = DataFactory.Create<DeclineMoveData>();
			data.Index = index;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
			// The index travels as a packed unsigned integer, so small indexes take fewer bytes.
			// It is cast back to int on read.
			Index = (int)reader.ReadPackedUInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((uint)Index);
        }

        public override string EventName
        {
			get
			{
				return "PlayerMovementController.DeclineMove";
			}
        }
    }
}
