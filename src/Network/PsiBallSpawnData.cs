/*
 * Carries the launch state of one psi ball: a special flag, group, enemy count, counter, flight
 * direction, owner and both radii. Create copies these from a PsiBallBullet, turning the flag into
 * a byte of 1 or 0 and casting the integer counts to uint.
 */
using GamePlay;
using GamePlay.Sync;
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Spawn data of a psi ball: owner, flight direction and the ball and explosion radii.
    /// </summary>
    public class PsiBallSpawnData : BaseData
    {
        public byte IsSpecial { get; private set; }
        public uint GroupId { get; private set; }
        public uint EnemiesCount { get; private set; }
        public uint Counter { get; private set; }
        public Vector3 Direction { get; private set; }
        public string OwnerId { get; private set; }
        public float Radius { get; private set; }
        public float ExplosionRadius { get; private set; }

        public static PsiBallSpawnData Create(PsiBallBullet ball)
        {
            var data = DataFactory.Create<PsiBallSpawnData>();
            data.IsSpecial = (byte)(ball.IsSpecial ? 1 : 0);
            data.GroupId = (uint)ball.GroupId;
            data.EnemiesCount = (uint)ball.EnemiesCount;
            data.Counter = (uint)ball.Counter;
            data.Direction = ball.Direction;
            data.OwnerId = ball.OwnerId;
            data.Radius = ball.Radius;
            data.ExplosionRadius = ball.ExplosionRadius;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            IsSpecial = reader.ReadByte();
            // Packed integers take fewer bytes for small values, so both sides must use the packed
            // read and write for these three fields.
            GroupId = reader.ReadPackedUInt32();
            EnemiesCount = reader.ReadPackedUInt32();
            Counter = reader.ReadPackedUInt32();
            // The direction is decoded through CompressedDirection into a local, because a
            // property cannot be passed by ref.
            Vector3 direction = Vector3.zero;
            CompressedDirection.Deserialize(reader, ref direction);
            Direction = direction;
            OwnerId = reader.ReadString();
            Radius = reader.ReadSingle();
            ExplosionRadius = reader.ReadSingle();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(IsSpecial);
            writer.WritePackedUInt32(GroupId);
            writer.WritePackedUInt32(EnemiesCount);
            writer.WritePackedUInt32(Counter);
            // Writes the direction in compressed form, at the position where Deserialize expects
            // it, between the counter and the owner id.
            new CompressedDirection(Direction).Serialize(writer);
            writer.Write(OwnerId);
            writer.Write(Radius);
            writer.Write(ExplosionRadius);
        }
    }
}
