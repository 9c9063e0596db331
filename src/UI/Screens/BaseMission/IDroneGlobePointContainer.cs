/*
 * Holds globe points of one drone point type, looked up by id.
 */
using ServerSide.UserInfoComponents;

namespace UI.Screens.BaseMission
{
    public interface IDroneGlobePointContainer
    {
        DronePointType Type { get; }
        GlobePoint GetGlobePoint(int pointId);
    }
}
