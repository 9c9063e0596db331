/*
 * Carries one map slot inside a unit event, built from a live MapPoint slot and written to and
 * from the network stream. Every point sends its id and slot index; only the temporary point id
 * also sends position, rotation and next point id, so the reader checks the id it has just read to
 * know whether those fields follow.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// A map slot as a unit event carries it. Id -2 is a temporary point built where the unit
    /// lies; it also carries its position, rotation and the point the unit leaves it for.
    /// </summary>
    public class SyncEventPoint : Serializable
    {
        public const int TEMPORARY_POINT_ID = -2;

        public SyncEventPoint()
        {
            PointId = -1;
            NextPointId = -1;
            Rotation = Quaternion.identity;
        }

        public SyncEventPoint(MapPoint.SlotData slot) : this()
        {
            PointId = slot.Point.Id;
            SlotIndex = slot.Index;
            Position = slot.Transform.position;
            Rotation = slot.Transform.rotation;
            // Only the first neighbour becomes the next point; a point with no neighbours keeps
            // NextPointId at -1 from the chained constructor.
            if (slot.Point.Neighbors.Count > 0)
            {
                NextPointId = slot.Point.Neighbors[0].Id;
            }
        }

        public int PointId { get; set; }
        public int SlotIndex { get; set; }
        public Vector3 Position { get; set; }
        public Quaternion Rotation { get; set; }
        public int NextPointId { get; set; }

        public void Deserialize(NetworkReader reader)
        {
            PointId = reader.ReadInt32();
            // SlotIndex crosses as a packed uint and is cast back to int here.
            SlotIndex = (int)reader.ReadPackedUInt32();
            // For other ids nothing more is read, so these fields keep whatever values the object
            // already held; Serialize must branch on the same id and write in the same order.
            if (PointId == TEMPORARY_POINT_ID)
            {
                Position = reader.ReadVector3();
                Rotation = reader.ReadQuaternion();
                NextPointId = reader.ReadInt32();
            }
        }

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(PointId);
            writer.WritePackedUInt32((uint)SlotIndex);
            if (PointId == TEMPORARY_POINT_ID)
            {
                writer.Write(Position);
                writer.Write(Rotation);
                writer.Write(NextPointId);
            }
        }

        public override string ToString()
        {
            return string.Format("[Point: {0}, Slot: {1}]", PointId, SlotIndex);
        }
    }
}
