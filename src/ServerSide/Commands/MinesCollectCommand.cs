/*
 * Starts collecting from a mine through the minesCollect event. It sends the mine id, the drone
 * slot and the caller's start time, all as integers passed through unchanged.
 */
namespace ServerSide.Commands
{
    public class MinesCollectCommand : GameCommandBase
    {
        public const string EVENT = "minesCollect";

        [AmfProperty("mineId")]
        public int MineId { get; private set; }

        [AmfProperty("droneSlotId")]
        public int DroneSlotId { get; private set; }

        [AmfProperty("startTime")]
        public int StartTime { get; private set; }

        public MinesCollectCommand(int mineId, int droneSlotId, int startTime) : base(EVENT)
        {
            MineId = mineId;
            DroneSlotId = droneSlotId;
            StartTime = startTime;
        }

        public override string CommandEvent 
        {
            get { return EVENT; }
        }
    }
}
