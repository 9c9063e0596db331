/*
 * Sends "droneCollect" with an optional array of slot ids under "droneSlotIds"; with no argument
 * the array is null and is sent as null.
 */
namespace ServerSide.Commands
{
    public class DroneCollectAllCommand : GameCommandBase
    {
        public const string EVENT = "droneCollect";

        public DroneCollectAllCommand(int[] slots = null) : base(EVENT)
        {
            Slots = slots;
        }
     
        [AmfProperty("droneSlotIds")]
        public int[] Slots { get; private set; }
            
            
        public override string CommandEvent => EVENT;
    }
}
