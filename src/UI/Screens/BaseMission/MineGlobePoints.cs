/*
 * Spawns mine points on the globe from the user's mine list, marks them as mine-type drone
 * targets, and initializes each spawned point's GlobeMinePoint component with its mine info.
 */
using ServerSide;
using ServerSide.UserInfoComponents;

namespace UI.Screens.BaseMission
{
public class MineGlobePoints: DroneGlobePointController<MineInfo>
{
    public override DronePointType Type => DronePointType.Mine;

    public MineGlobePoints(UserInfo userInfo, IGlobePointProvider<MineInfo> pointProvider, IPointController pointController):
    base(pointProvider, pointController, userInfo.Mines.Points)
    {
    }
    
    protected override void OnPointAdded(GlobePoint point, MineInfo info)
    {
        base.OnPointAdded(point, info);
        point.GetComponent<GlobeMinePoint>().Initialize(info);
    }
}
}
