/*
 * Describes a timed turn of a unit as a sync event. It holds the target kind, start and end
 * rotation, turn time and hold time, writes them in a fixed order, and hands itself to the unit's
 * event controller to play.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Turns the unit toward a target for Duration seconds and holds it for ExitTime more.
    /// </summary>
    public class SyncEventRotate : SyncEventBase
    {
        public enum RotateTarget
        {
            Opponent,
            Center,
            Left,
            Right
        }

        public SyncEventRotate()
            : base()
        {
            // Reset is sealed, so this constructor call cannot reach an override in a subclass.
            this.Reset();
        }

        public RotateTarget TargetRotation { get; set; }
        public Quaternion StartRotation { get; set; }
        public Quaternion EndRotation { get; set; }
        public float Duration { get; set; }
        public float ExitTime { get; set; }

        public override SyncEventType GetEventType()
        {
            return SyncEventType.Rotate;
        }

        public override void Deserialize(NetworkReader reader)
        {
            // The target kind travels as one byte, which holds all four enum values.
            this.TargetRotation = (RotateTarget)reader.ReadByte();
            this.StartRotation = reader.ReadQuaternion();
            this.EndRotation = reader.ReadQuaternion();
            this.Duration = reader.ReadSingle();
            this.ExitTime = reader.ReadSingle();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write((byte)TargetRotation);
            writer.Write(StartRotation);
            writer.Write(EndRotation);
            writer.Write(Duration);
            writer.Write(ExitTime);
        }

        public override void Run(Unit unit)
        {
            unit.EventController.RunRotateAction(this);
        }

        public sealed override void Reset()
        {
            // Also clears the base net unit id, so a reused event starts from zero.
            this.NetUnitId = 0;
            this.TargetRotation = RotateTarget.Opponent;
            this.StartRotation = Quaternion.identity;
            this.EndRotation = Quaternion.identity;
            this.Duration = 0;
            this.ExitTime = 0;
        }
    }
}
