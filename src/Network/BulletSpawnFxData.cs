/*
 * Tells the receiver to spawn a bullet effect. It carries a network id, the effect path, the unit
 * involved, a position, a surface normal, the surface type and whether this is a shot effect. Both
 * vectors pass through CompressedVector in Serialize and Deserialize, in the same order.
 */
using GamePlay.Sync;
using ServerData;
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    public class BulletSpawnFxData : BaseData
    {
        public const string EVENT_SPAWN_FX = "Bullet.SpawnFx";

        public const short MsgType = 2019;

        public BulletSpawnFxData() { }

        public uint NetId { get; private set; }
        public Vector3 Position;
        /// <summary>
        /// Create stores the surface normal here.
        /// </summary>
        public Vector3 Hit;
        public string EffectPath;
        public string UnitId;
        public bool IsShotEffect;
        public byte Surface;

        public override string EventName
        {
            get
            {
                return EVENT_SPAWN_FX;
            }
        }

        public static BulletSpawnFxData Create(uint netId, string effectPath, Vector3 position, string unitId,
            Vector3 surfaceNormal, bool isShotEffect, FxSettings.Entry.SurfaceTypesE surface)
        {
            var result = DataFactory.Create<BulletSpawnFxData>();
            result.NetId = netId;
            result.EffectPath = effectPath;
            result.UnitId = unitId;
            result.Position = position;
            result.Hit = surfaceNormal;
            result.IsShotEffect = isShotEffect;
            // The surface type enum is narrowed to a byte, so its values must stay within 0..255.
            result.Surface = (byte)surface;

            return result;
        }
        
        public override void Deserialize(NetworkReader reader)
        {
            NetId = reader.ReadPackedUInt32();

            Vector3 position = Vector3.zero;
            CompressedVector.Deserialize(reader, ref position);
            Position = position;

            Vector3 hit = Vector3.zero;
            CompressedVector.Deserialize(reader, ref hit);
            Hit = hit;

            Surface = reader.ReadByte();
            // Only the byte value 1 counts as true, matching the 1 or 0 that Serialize writes.
            IsShotEffect = reader.ReadByte() == 1;
            EffectPath = reader.ReadString();
            UnitId = reader.ReadString();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32(NetId);
            (new CompressedVector(Position)).Serialize(writer);
            (new CompressedVector(Hit)).Serialize(writer);
            writer.Write(Surface);
            writer.Write((byte)(IsShotEffect ? 1 : 0));
            writer.Write(EffectPath);
            writer.Write(UnitId);
        }
    }
}
