/*
 * Syncs an aim-at-point command for a unit: Create builds it for a unit id, Serialize and
 * Deserialize move the point and angle velocity across the wire, and Run hands both values to the
 * unit's EventController.
 */
using GamePlay.Sync;
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    public class SyncEventAimAtPoint : SyncEventBase
    {
        public SyncEventAimAtPoint()
            : base()
        {
        }

        public Vector3 Point { get; set; }
        public float AngleVelocity { get; set; }

        public override SyncEventType GetEventType()
        {
            return SyncEventType.AimAtPoint;
        }

        /// <summary>
        /// Builds the event with new rather than through SyncEventFactory, unlike the dash and move
        /// events.
        /// </summary>
        public static SyncEventAimAtPoint Create(uint netUnitId, Vector3 point, float angleVelocity)
        {
            SyncEventAimAtPoint syncEvent = new SyncEventAimAtPoint();
            syncEvent.NetUnitId = netUnitId;

            syncEvent.Point = point;
            syncEvent.AngleVelocity = angleVelocity;
            return syncEvent;
        }

        public override void Deserialize(NetworkReader reader)
        {
            Vector3 point = Vector3.zero;
            CompressedDirection.Deserialize(reader, ref point);
            Point = point;
            
            // Angle velocity travels as an integer in units of 1/500, so 90.3 is sent as 45150 and
            // read back as 90.3; anything finer is truncated.
            AngleVelocity = reader.ReadPackedUInt32() / 500.0f;
        }

        public override void Serialize(NetworkWriter writer)
        {
            CompressedDirection.Serialize(writer, Point);
            writer.WritePackedUInt32((uint)(AngleVelocity * 500));
        }

        public override void Run(Unit unit)
        {          
            unit.EventController.AimAtPoint(Point, AngleVelocity);
        }

        public override string ToString()
        {
            return string.Format("Point: {0}, AngleVelocity: {1}", Point, AngleVelocity);
        }

        public override void Reset()
        {
            this.NetUnitId = 0;
            this.Point = Vector3.zero;
            this.AngleVelocity = 0f;
        }
    }
}
