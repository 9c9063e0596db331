/*
 * Returns integer globe point lists: passed missions, or one sector type's points.
 */
using System.Collections.Generic;

namespace Tools.GlobeHexEditor
{
    public interface IUserGlobePointsProvider
    {
        List<int> GetPassedMissionsPoints();

        List<int> GetUserGlobePoints(GlobeSectorType type);
    }
}
