/*
 * Describes a spawned bullet: type, special flag, projectile and group counts, velocity modifier,
 * damage type, enemy count, a counter, a compressed direction and the owner id. Create copies
 * these from a Bullet. Serialize and Deserialize share the same order, with the direction passing
 * through CompressedDirection.
 */
using GamePlay.Sync;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    public class BulletSpawnData : BaseData
    {
        /// <summary>
        /// Holds the velocity modifier in hundredths so it can be sent as a packed integer.
        /// </summary>
        protected uint _modifier;

        public BulletSpawnData() { }

        public float Modifier
        {
            get { return _modifier / 100.0f; }
            // The setter truncates, so 1.257 is stored as 125 and reads back as 1.25.
            set { _modifier = (uint)(value * 100); }
        }

        public Vector3 Direction { get; set; }
        public string OwnerId { get; set; }
        public uint DamageTypeId { get; set; }
        public uint EnemiesCount { get; set; }
        public uint Counter { get; set; }
        public byte Type { get; set; }
        public byte IsSpecial { get; set; }
        public uint ProjectilesCount { get; set; }
        public uint GroupId { get; set; }

        public static BulletSpawnData Create(Bullet bullet)
        {
            var result = DataFactory.Create<BulletSpawnData>();
            result.Type = (byte)bullet.Type;
            result.IsSpecial = (byte)(bullet.IsSpecial ? 1 : 0);
            result.ProjectilesCount = (uint)bullet.ProjectilesCount;
            result.GroupId = (uint)bullet.GroupId;
            result.Modifier = bullet.VelocityModifier;
            result.Direction = bullet.Direction;
            result.OwnerId = bullet.OwnerId;
            result.DamageTypeId = (uint)bullet.DamageType.Id;
            result.EnemiesCount = (uint)bullet.EnemiesCount;
            result.Counter = (uint)bullet.Counter;

            return result;
        }

        public override void Deserialize(NetworkReader reader)
        {
            Type = reader.ReadByte();
            IsSpecial = reader.ReadByte();
            ProjectilesCount = reader.ReadPackedUInt32();
            GroupId = reader.ReadPackedUInt32();
            // The raw hundredths go straight into the field, skipping the float conversion in the
            // setter.
            _modifier = reader.ReadPackedUInt32();
            DamageTypeId = reader.ReadPackedUInt32();
            EnemiesCount = reader.ReadPackedUInt32();
            Counter = reader.ReadPackedUInt32();

            // A local is filled because a property cannot be passed by ref.
            Vector3 direction = Vector3.zero;
            CompressedDirection.Deserialize(reader, ref direction);
            Direction = direction;
            OwnerId = reader.ReadString();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Type);
            writer.Write(IsSpecial);
            writer.WritePackedUInt32(ProjectilesCount);
            writer.WritePackedUInt32(GroupId);
            writer.WritePackedUInt32(_modifier);
            writer.WritePackedUInt32(DamageTypeId);
            writer.WritePackedUInt32(EnemiesCount);
            writer.WritePackedUInt32(Counter);
            new CompressedDirection(Direction).Serialize(writer);
            writer.Write(OwnerId);
        }
    }
}
