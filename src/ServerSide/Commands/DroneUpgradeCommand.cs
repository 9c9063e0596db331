/*
 * Builds the "droneUpgrade" request for a single drone slot, sent as a plain integer under
 * "droneSlotId" rather than as an array.
 */
namespace ServerSide.Commands
{
    public class DroneUpgradeCommand : GameCommandBase
    {
        public const string EVENT = "droneUpgrade";

        public DroneUpgradeCommand(int droneSlotId) : base(EVENT)
        {
            DroneSlotId = droneSlotId;
        }

        public override string CommandEvent => EVENT;

        [AmfProperty("droneSlotId")]
        public int DroneSlotId { get; private set; }
    }
}
