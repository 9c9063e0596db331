/*
 * Carries one hit-point update between peers: Create fills the fields, Serialize packs them into a
 * NetworkWriter, and Deserialize reads them back in the same order, so the two methods must change
 * together. Health travels as a fixed-point integer in thousandths, the two ids travel as strings,
 * and the two booleans share one flag byte.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    public class HpDataSync : BaseData
    {
        public const short MsgType = 1113;
        public override short MessageType { get { return HpDataSync.MsgType; } }

        public float Health { get; set; }
        public int RealDamage { get; set; }
        public string OwnerId { get; private set; }
        public string TargetId { get; private set; }
        public bool IsDead { get; set; }
        public bool IsGrenade { get; set; }
        public int Counter { get; set; }

        /// <summary>
        /// OwnerId and TargetId have private setters, so only Create and Deserialize can set them.
        /// </summary>
        public static HpDataSync Create(int realDamage, float health, string ownerId, string targetId, int counter, bool isDead = false, bool isGrenade = false)
        {
            HpDataSync data = DataFactory.Create<HpDataSync>();
            data.IsGrenade = isGrenade;
            data.RealDamage = realDamage;
            data.Health = health;
            data.OwnerId = ownerId;
            data.TargetId = targetId;
            data.IsDead = isDead;
            data.Counter = counter;

            return data;
        }

        public HpDataSync()
        { }

        public override void Deserialize(NetworkReader reader)
        {
            int fix = (int) reader.ReadPackedUInt32();
            // Undoes the thousandths scaling, so 75003 reads back as 75.003 and zero stays 0.
            Health = fix > 0 ? fix / 1000.0f : 0.0f;
            RealDamage = (int) reader.ReadPackedUInt32();
            Counter = (int) reader.ReadPackedUInt32();
            OwnerId = reader.ReadString();
            TargetId = reader.ReadString();

            byte flags = reader.ReadByte();
            IsDead = (flags & 1) != 0;
            IsGrenade = ((flags >> 1) & 1) != 0;
        }

        public override void Serialize(NetworkWriter writer)
        {
            // Health of zero or below is sent as 0; other values are truncated to thousandths, so
            // 75.0037 becomes 75003.
            uint fix = Health > 0.0f ? (uint)(Health * 1000) : 0;
            writer.WritePackedUInt32(fix);
            writer.WritePackedUInt32((uint)RealDamage);
            writer.WritePackedUInt32((uint)Counter);
            writer.Write(OwnerId);
            writer.Write(TargetId);

            // Bit 0 holds IsDead and bit 1 holds IsGrenade, so a dead grenade hit is sent as 3.
            byte flags = 0;
            flags |= (byte)(IsDead ? 1 : 0);
            flags |= (byte)((IsGrenade ? 1 : 0) << 1);
            writer.Write(flags);
        }

        public override string EventName
        {
            get
            {
                return "Connector.hpDataSync";
            }
        }
    }
}
