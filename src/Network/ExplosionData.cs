/*
 * Reports an explosion at a world position, which is sent as a single Vector3.
 */
using UnityEngine.Networking;
using UnityEngine;

namespace Network
{
    public class ExplosionData : BaseData
    {
        public const short MsgType = 1056;

        public Vector3 Position { get; private set; }

        public static ExplosionData Create(Vector3 position)
        {
            ExplosionData result = DataFactory.Create<ExplosionData>();
            result.Position = position;

            return result;
        }

        public override void Deserialize(NetworkReader reader)
        {
            // ReadVector3 reads the three floats in the order that Write(Vector3) emits them, so
            // the message body is 12 bytes.
            Position = reader.ReadVector3();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Position);
        }

        public override string EventName
        {
            get {
                return "Connector.explosion";
            }
        }
    }
}
