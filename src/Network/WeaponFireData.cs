/*
 * Describes one hitscan shot in one of three layouts, chosen by the hit type. Each public Create
 * overload picks a layout from its arguments and fills only that layout's fields, after a private
 * Create sets the shared header. Serialize writes the header and then the chosen layout, and
 * Deserialize reads the hit type first and takes the same branch.
 */
using GamePlay;
using ServerData;
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// A shot of a hitscan weapon: what it hit decides the rest. A miss carries the shot bias
    /// and direction, a unit hit the collider and the unit, a destructible hit the collider and
    /// the part.
    /// </summary>
    public class WeaponFireData : BaseData
    {
        public uint SyncBulletId { get; private set; }
        public string OwnerId { get; private set; }
        public WeaponKinds Type { get; private set; }
        public HitType CurrentHitType { get; private set; }
        public Vector3 Bias { get; private set; }
        public Vector3 Direction { get; private set; }
        public int ColliderIndex { get; private set; }
        public string TargetId { get; private set; }
        public int ColliderPartIndex { get; private set; }
        public int HitDestructiblePartId { get; private set; }

        public static WeaponFireData Create(uint syncBulletId, string ownerId, WeaponKinds type, Vector3 bias, Vector3 direction)
        {
            // No hit: only bias and direction are filled; the collider fields stay zero and are
            // not sent.
            var data = Create(syncBulletId, ownerId, type, HitType.None);
            data.Bias = bias;
            data.Direction = direction;
            return data;
        }

        public static WeaponFireData Create(uint syncBulletId, string ownerId, WeaponKinds type, int colliderIndex, string targetId)
        {
            // Unit hit: collider index and target id; the destructible part fields are not sent.
            var data = Create(syncBulletId, ownerId, type, HitType.Unit);
            data.ColliderIndex = colliderIndex;
            data.TargetId = targetId;
            return data;
        }

        public static WeaponFireData Create(uint syncBulletId, string ownerId, WeaponKinds type, int colliderIndex, int colliderPartIndex, int hitDestructiblePartId)
        {
            var data = Create(syncBulletId, ownerId, type, HitType.Destructible);
            data.ColliderIndex = colliderIndex;
            data.ColliderPartIndex = colliderPartIndex;
            data.HitDestructiblePartId = hitDestructiblePartId;
            return data;
        }

        private static WeaponFireData Create(uint syncBulletId, string ownerId, WeaponKinds type, HitType hitType)
        {
            var data = DataFactory.Create<WeaponFireData>();
            data.SyncBulletId = syncBulletId;
            data.OwnerId = ownerId;
            data.Type = type;
            data.CurrentHitType = hitType;
            // Every message starts with an empty target id, so only the unit overload sets a real
            // one and none built here is left null.
            data.TargetId = string.Empty;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            SyncBulletId = reader.ReadPackedUInt32();
            OwnerId = reader.ReadString();
            Type = (WeaponKinds)reader.ReadInt32();
            // The hit type comes as one byte and must be read before the switch that depends on
            // it.
            CurrentHitType = (HitType)reader.ReadByte();
            // Example: a unit hit reads the packed id, owner, type and hit byte, then the collider
            // index and target id; nothing else follows.
            switch (CurrentHitType)
            {
                case HitType.None:
                    Bias = reader.ReadVector3();
                    Direction = reader.ReadVector3();
                    break;
                case HitType.Unit:
                    ColliderIndex = reader.ReadInt32();
                    TargetId = reader.ReadString();
                    break;
                // Any hit type other than None and Unit takes the destructible layout, here and in
                // Serialize alike.
                default:
                    ColliderIndex = reader.ReadInt32();
                    ColliderPartIndex = reader.ReadInt32();
                    HitDestructiblePartId = reader.ReadInt32();
                    break;
            }
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32(SyncBulletId);
            writer.Write(OwnerId);
            writer.Write((int)Type);
            writer.Write((byte)CurrentHitType);
            // The branches must match Deserialize field for field, or every value after the hit
            // byte is misread.
            switch (CurrentHitType)
            {
                case HitType.None:
                    writer.Write(Bias);
                    writer.Write(Direction);
                    break;
                case HitType.Unit:
                    writer.Write(ColliderIndex);
                    writer.Write(TargetId);
                    break;
                default:
                    writer.Write(ColliderIndex);
                    writer.Write(ColliderPartIndex);
                    writer.Write(HitDestructiblePartId);
                    break;
            }
        }
    }
}
