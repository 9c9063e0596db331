/*
 * Command data for sending a drone: point type, target id, slot id and start time.
 */
using ServerSide.UserInfoComponents;


namespace ServerSide.Commands
{
    public interface ISendDroneCommand
    {
        DronePointType TargetType { get; }
        int TargetId { get; }
        int DroneSlotId { get; }
        int StartTime { get; }
    }
}
