/*
 * IsDronePoint is true only for the mine, stash and terrorFailed point types and false for every
 * other TypeE value.
 */
namespace ServerData
{
    public static class GlobePointsExtentions
    {
        public static bool IsDronePoint(this GlobePoints.TypeE point)
        {
            return 
				point == GlobePoints.TypeE.mine ||
                point == GlobePoints.TypeE.stash ||
                point == GlobePoints.TypeE.terrorFailed;
        }
    }
}
