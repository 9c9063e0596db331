/*
 * Reports damage over time to a target: the target id, the damage amount and the full health. The
 * two numbers follow the target id string as packed unsigned integers.
 */
using UnityEngine.Networking;

namespace Network
{
    public class DotDamageData : BaseData
    {
        public const short MsgType = 1067;

        public string TargetId { get; private set; }

        public int Damage { get; private set; }

        public int FullHealth { get; private set; }

        /// <summary>
        /// The parameter order differs from the wire order. Damage and full health come first here
        /// and the target id last, while Serialize writes the target id first.
        /// </summary>
        public static DotDamageData Create(int damage, int fullHealth, string targetId)
        {
            DotDamageData result = DataFactory.Create<DotDamageData>();
            result.TargetId = targetId;
			result.Damage = damage;
			result.FullHealth = fullHealth;

            return result;
        }

        public override void Deserialize(NetworkReader reader)
        {
            TargetId = reader.ReadString();
            Damage = (int)reader.ReadPackedUInt32();
            FullHealth = (int)reader.ReadPackedUInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(TargetId);
            writer.WritePackedUInt32((uint)Damage);
            writer.WritePackedUInt32((uint)FullHealth);
        }

        public override string EventName
        {
            get {
                return "Connector.gotDamage";
            }
        }
    }
}
