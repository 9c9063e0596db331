/*
 * Syncs a dash toward a map slot: Create fills the event, Serialize writes the slot point, the
 * duration in thousandths and two booleans, Deserialize reads them in that same order, and Run
 * passes the event to the unit's EventController.Dash.
 */
using UnityEngine;
using UnityEngine.Networking;
using Common;

namespace Network
{       
    public class SyncEventDash : SyncEventBase
    {
        private const float PRECISION = 1000.0f;

        public SyncEventDash()
            : base()
        {
            // Reset gives Point a value before Deserialize calls Point.Deserialize on it.
            this.Reset();
        }

        public SyncEventPoint Point { get; set; }
        public float Duration { get; set; }
        public bool Strafe { get; set; }
        public bool EnableDashTrigger { get; set; }

        public override SyncEventType GetEventType()
        {
            return SyncEventType.Dash;
        }

        public static SyncEventDash Create(uint netUnitId, float duration, bool strafe, MapPoint.SlotData slot, bool enableDashTrigger)
        {
            // The instance comes from SyncEventFactory; if it is not a SyncEventDash, the as cast
            // yields null and the next assignment throws a NullReferenceException.
            SyncEventDash syncEvent = SyncEventFactory.CreateByType(SyncEventType.Dash) as SyncEventDash;
            syncEvent.NetUnitId = netUnitId;
            syncEvent.Duration = duration;
            syncEvent.Point = new SyncEventPoint(slot);
            syncEvent.Strafe = strafe;
            syncEvent.EnableDashTrigger = enableDashTrigger;

            return syncEvent;
        }

        public override void Deserialize(NetworkReader reader)
        {       
            Point.Deserialize(reader);
            // Duration arrives in thousandths, so 250 reads back as 0.25.
            this.Duration = reader.ReadPackedUInt32() / PRECISION;
            this.Strafe = reader.ReadBoolean();
            this.EnableDashTrigger = reader.ReadBoolean();
        }

        public override void Serialize(NetworkWriter writer)
        {
            Point.Serialize(writer);
            // Truncates to thousandths, so 0.2505 is sent as 250; the round trip holds only for
            // non-negative values.
            writer.WritePackedUInt32((uint)(Duration * PRECISION));
            writer.Write(Strafe);
            writer.Write(EnableDashTrigger);
        }       

        public override void Run(Unit unit)
        {          
            unit.EventController.Dash(this);
        }

        public override string ToString()
        {
            return string.Format("Point: {0}, Duration: {1}, Strafe: {2}, EnableDashTrigger: {3}", Point, Duration, Strafe, EnableDashTrigger);
        }

        public sealed override void Reset()
        {
            this.NetUnitId = 0;
            this.Point = new SyncEventPoint();
            this.Duration = 0.0f;
            this.Strafe = false;
            this.EnableDashTrigger = false;
        }
    }
}
