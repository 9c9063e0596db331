/*
 * Builds a "stashSendDrone" command that sends a drone slot to a stash at a given start time. It
 * implements ISendDroneCommand with TargetType fixed to Stash, so the drone send handler looks the
 * target up as a stash point. TargetId is serialized under "stashId".
 */
using Network;
using ServerSide;
using ServerSide.UserInfoComponents;

namespace ServerSide.Commands
{
    public class StashSendDroneCommand : GameCommandBase, ISendDroneCommand
    {
        public const string EVENT = "stashSendDrone";

        public StashSendDroneCommand(int targetId, int droneSlotId, int startTime) :
            base("stashSendDrone")
        {
            TargetId = targetId;
            DroneSlotId = droneSlotId;
            StartTime = startTime;
        }

        public override string CommandEvent
        {
            get
            {
                return EVENT;
            }
        }

        /// <summary>
        /// TargetType carries no AmfProperty attribute; it exists for the handler's target lookup.
        /// </summary>
        public DronePointType TargetType => DronePointType.Stash;

        [AmfProperty("stashId")]
        public int TargetId { get; private set; }

        [AmfProperty("droneSlotId")]
        public int DroneSlotId { get; private set; }

        [AmfProperty("startTime")]
        public int StartTime { get; private set; }
    }
}
