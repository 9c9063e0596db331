/*
 * Sends the same "droneCollect" event and "droneSlotIds" key as DroneCollectAllCommand, but wraps
 * one slot id in a one-element array, so the default argument gives [0].
 */
namespace ServerSide.Commands
{
    public class DroneCollectCommand : GameCommandBase
    {
        public const string EVENT = "droneCollect";

        public DroneCollectCommand(int droneSlotId = 0) : base(EVENT)
        {
            DroneSlotId = new int[]{droneSlotId};
        }

        public override string CommandEvent => EVENT;

        [AmfProperty("droneSlotIds")]
        public int[] DroneSlotId { get; private set; }
    }
}
