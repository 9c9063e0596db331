/*
 * Builds the "failedTerrorSendDrone" request, which sends the drone in one slot toward a
 * failed-terror target at a start time; all three values are integers.
 */
using ServerSide.UserInfoComponents;

namespace ServerSide.Commands
{
    public class FailedTerrorSendDroneCommand : GameCommandBase, ISendDroneCommand
    {
        public const string EVENT = "failedTerrorSendDrone";

        public FailedTerrorSendDroneCommand(int targetId, int droneSlotId, int startTime) : base(EVENT)
        {
            TargetId = targetId;
            DroneSlotId = droneSlotId;
            StartTime = startTime;
        }

        public override string CommandEvent => EVENT;
        /// <summary>
        /// Fixed target kind required by ISendDroneCommand; it has no AmfProperty, so it is not
        /// serialized.
        /// </summary>
        public DronePointType TargetType => DronePointType.FailedTerror;
        /// <summary>
        /// The general-purpose TargetId is sent under the more specific "failedTerrorId" key.
        /// </summary>
        [AmfProperty("failedTerrorId")]
        public int TargetId { get; private set; }

        [AmfProperty("droneSlotId")]
        public int DroneSlotId { get; private set; }

        [AmfProperty("startTime")]
        public int StartTime { get; private set; }
    }
}
