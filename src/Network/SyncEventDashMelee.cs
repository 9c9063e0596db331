/*
 * Syncs a melee dash between two points: Create fills an event taken from SyncEventFactory,
 * Serialize writes the start point, the end point and the two durations, Deserialize reads them in
 * the same order, and Run passes the event to the unit's EventController.DashMelee. Both points go
 * through CompressedVector, while both durations are sent as integers in thousandths.
 */
using UnityEngine;
using UnityEngine.Networking;
using Common;
using GamePlay.Sync;

namespace Network
{
    public class SyncEventDashMelee : SyncEventBase
    {
        private const float PRECISION = 1000.0f;

        public SyncEventDashMelee()
            : base()
        {
            // Reset runs after the field initializers, so a new event starts with DashDuration 1.0
            // and CurrentDuration 1.0, not the 3.0 on the field.
            this.Reset();
        }

        public Vector3 StartPoint { get; set; }
        public Vector3 EndPoint { get; set; }
        public float DashDuration = 1.0f;
        public float CurrentDuration = 3.0f;

        public override SyncEventType GetEventType()
        {
            return SyncEventType.DashMelee;
        }

        public static SyncEventDashMelee Create(uint netUnitId, Vector3 startPoint, Vector3 endPoint, float dashDuration, float currentDuration)
        {
            // If the factory does not return a SyncEventDashMelee, the as cast gives null and the
            // next line throws.
            SyncEventDashMelee syncEvent = SyncEventFactory.CreateByType(SyncEventType.DashMelee) as SyncEventDashMelee;
            syncEvent.NetUnitId = netUnitId;
            syncEvent.StartPoint = startPoint;
            syncEvent.EndPoint = endPoint;
            syncEvent.DashDuration = dashDuration;
            syncEvent.CurrentDuration = currentDuration;

            return syncEvent;
        }

        public override void Deserialize(NetworkReader reader)
        {       
            Vector3 startpoint = Vector3.zero;
            CompressedVector.Deserialize(reader, ref startpoint);
            StartPoint = startpoint;

            Vector3 endpoint = Vector3.zero;
            CompressedVector.Deserialize(reader, ref endpoint);
            this.EndPoint = endpoint;

            // Both durations read back divided by 1000, so 1500 becomes 1.5; reads must stay in
            // the order Serialize writes them.
            this.DashDuration = reader.ReadPackedUInt32() / PRECISION;
            this.CurrentDuration = reader.ReadPackedUInt32() / PRECISION;
        }

        public override void Serialize(NetworkWriter writer)
        {
            CompressedVector.Serialize(writer, StartPoint);
            CompressedVector.Serialize(writer, EndPoint);
            // Anything below a thousandth is truncated, so 0.7509 goes out as 750.
            writer.WritePackedUInt32((uint)(DashDuration * PRECISION));
            writer.WritePackedUInt32((uint)(CurrentDuration * PRECISION));
        }       

        public override void Run(Unit unit)        
        {          
            unit.EventController.DashMelee(this);
        }

        public override string ToString()
        {
            return string.Format("SyncEventDashMelee DashDuration: {0}, CurrentDuration: {1}, StartPoint: {2}, EndPoint: {3}", this.DashDuration, this.CurrentDuration, this.StartPoint, this.EndPoint);
        }

        public sealed override void Reset()
        {
            this.NetUnitId = 0;
            this.StartPoint = Vector3.zero;
            this.EndPoint = Vector3.zero;
            this.DashDuration = 1.0f;
            this.CurrentDuration = 1.0f;
        }
    }
}
