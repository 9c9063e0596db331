/*
 * Syncs a unit's move to a map slot along with its timing: Create fills an event taken from
 * SyncEventFactory, Serialize writes the slot point, four time and speed values scaled to
 * thousandths and three booleans, Deserialize reads them back in exactly that order, and Run hands
 * the event to the unit's EventController.MoveToPoint. Adding or reordering a field means changing
 * Serialize, Deserialize, Reset and ToString together.
 */
using UnityEngine;
using UnityEngine.Networking;
using Common;

namespace Network
{       
    public class SyncEventMove : SyncEventBase
    {
        private const float PRECISION = 1000.0f;

        public SyncEventMove()
            : base()
        {
            // Reset assigns Point, so Deserialize can call Point.Deserialize on a new instance.
            this.Reset();
        }

        public SyncEventPoint Point { get; set; }
        public float MovementPrepareTime { get; set; }
        public float MovementExitTime { get; set; }
        public float Velocity { get; set; }
        public float WaitTime { get; set; }
        public bool Strafe { get; set; }
        public bool IgnorExitDuration { get; set; }
        public bool UpdateRotation { get; set; }

        public override SyncEventType GetEventType()
        {
            return SyncEventType.Move;
        }

        public static SyncEventMove Create(uint netUnitId, float prepareTime, float exitTime, float velocity, float waitTime, bool strafe, MapPoint.SlotData slot, bool ignorExitDuration, bool updateRotation)
        {
            // If the factory returns some other type, the as cast yields null and the next line
            // throws.
            SyncEventMove syncEvent = SyncEventFactory.CreateByType(SyncEventType.Move) as SyncEventMove;
            syncEvent.NetUnitId = netUnitId;
            syncEvent.MovementPrepareTime = prepareTime;
            syncEvent.MovementExitTime = exitTime;
            syncEvent.Point = new SyncEventPoint(slot);
            syncEvent.Velocity = velocity;
            syncEvent.WaitTime = waitTime;
            syncEvent.Strafe = strafe;
            syncEvent.IgnorExitDuration = ignorExitDuration;
            syncEvent.UpdateRotation = updateRotation;
            
            return syncEvent;
        }

        public override void Deserialize(NetworkReader reader)
        {       
            Point.Deserialize(reader);

            // Each packed integer is divided by 1000, so a Velocity of 3500 reads back as 3.5 and
            // a WaitTime of 0 reads back as 0.
            this.MovementPrepareTime = reader.ReadPackedUInt32() / PRECISION;
            this.MovementExitTime = reader.ReadPackedUInt32() / PRECISION;
            this.Velocity = reader.ReadPackedUInt32() / PRECISION;
            this.WaitTime = reader.ReadPackedUInt32() / PRECISION;

            // The three booleans come after the floats, in the same order Serialize writes them.
            this.Strafe = reader.ReadBoolean();
            this.IgnorExitDuration = reader.ReadBoolean();
            this.UpdateRotation = reader.ReadBoolean();
        }

        public override void Serialize(NetworkWriter writer)
        {
            Point.Serialize(writer);

            // Each float is truncated to thousandths before the cast, so 0.0019 is sent as 1 and
            // reads back as 0.001; only non-negative values below about 4,294,967 survive the
            // round trip.
            writer.WritePackedUInt32((uint)(MovementPrepareTime * PRECISION));
            writer.WritePackedUInt32((uint)(MovementExitTime * PRECISION));
            writer.WritePackedUInt32((uint)(Velocity * PRECISION));
            writer.WritePackedUInt32((uint)(WaitTime * PRECISION));

            writer.Write(Strafe);
            writer.Write(IgnorExitDuration);
            writer.Write(UpdateRotation);
        }       

        public override void Run(Unit unit)
        {          
            unit.EventController.MoveToPoint(this);
        }

        public override string ToString()
        {
            return string.Format("Point: {0}, MovementPrepareTime: {1}, MovementExitTime: {2}, " +
                                 "Velocity: {3}, WaitTime: {4}, Strafe: {5}, IgnorExitDuration: {6}, UpdateRotation: {7}", Point, MovementPrepareTime, MovementExitTime,
                                 Velocity, WaitTime, Strafe, IgnorExitDuration, UpdateRotation);
        }

        /// <summary>
        /// Sets every property, Point included, back to its starting value, which is the state the
        /// constructor leaves.
        /// </summary>
        public sealed override void Reset()
        {
            this.NetUnitId = 0;
            this.MovementPrepareTime = 0;
            this.MovementExitTime = 0;
            this.Point = new SyncEventPoint();
            this.Velocity = 0;
            this.WaitTime = 0;
            this.Strafe = false;
            this.IgnorExitDuration = false;
            this.UpdateRotation = false;
        }
    }
}
