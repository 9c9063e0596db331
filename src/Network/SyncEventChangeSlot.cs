/*
 * Syncs a unit's move to another map slot: Create wraps the slot data in a SyncEventPoint,
 * Serialize and Deserialize hand all the work to that point, and Run passes the whole event to the
 * unit's EventController.ChangePoint.
 */
using UnityEngine;
using UnityEngine.Networking;
using Common;

namespace Network
{       
    public class SyncEventChangeSlot : SyncEventBase
    {
        public SyncEventChangeSlot()
            : base()
        {
            // Reset assigns Point here, so Deserialize has a point to read into on a newly built
            // event.
            this.Reset();
        }
        public SyncEventPoint Point { get; set; }

        public override SyncEventType GetEventType()
        {
            return SyncEventType.ChangeSlot;
        }

        public static SyncEventChangeSlot Create(uint netUnitId, MapPoint.SlotData slot)
        {
            SyncEventChangeSlot syncEvent = new SyncEventChangeSlot();
            syncEvent.NetUnitId = netUnitId;
            syncEvent.Point = new SyncEventPoint(slot);

            return syncEvent;
        }

        public override void Deserialize(NetworkReader reader)
        {
            Point.Deserialize(reader);
        }

        public override void Serialize(NetworkWriter writer)
        {
            Point.Serialize(writer);
        }

        public override void Run(Unit unit)
        {           
            unit.EventController.ChangePoint(this);
        }

        public override string ToString()
        {
            return string.Format("Point: {0}", Point);
        }

        /// <summary>
        /// Sealed so that no subclass can change what the constructor's call to Reset does.
        /// </summary>
        public sealed override void Reset()
        {
            this.NetUnitId = 0;
            this.Point = new SyncEventPoint();
        }
    }
}
