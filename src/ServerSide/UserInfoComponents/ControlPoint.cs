/*
 * Represents a globe sector as a control point with an observable type, which starts as patrol,
 * and a patrolled flag, which starts false. The extensions test a point against the user's lists
 * of terrors, failed terrors, stashes and companions.
 */
using ServerData;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
    public sealed class ControlPoint
    {
        public ControlPoint(GlobeSectors globeSector)
        {
            GlobeSector = globeSector;
            Type = new UnityBehavior<GlobePoints.TypeE>(GlobePoints.TypeE.patrol);
            Patrolled = new UnityBehavior<bool>(false);
        }

        public UnityBehavior<GlobePoints.TypeE> Type { get; private set; }
        public GlobeSectors GlobeSector { get; private set; }
        public UnityBehavior<bool> Patrolled { get; private set; }
    }

    public static class PatrolPointExtension
    {
        /// <summary>
        /// Each of these checks scans its list linearly and matches the sector Id against the
        /// entry's GlobePointId; an empty list yields false.
        /// </summary>
        public static bool IsTerror(this ControlPoint controlPoint, UserInfo userInfo)
        {
            foreach (var point in userInfo.TerrorInfo.Points)
            {
                if (controlPoint.GlobeSector.Id == point.GlobePointId)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsFailedTerror(this ControlPoint controlPoint, UserInfo userInfo)
        {
            foreach (var point in userInfo.FailedTerrors.Points)
            {
                if (controlPoint.GlobeSector.Id == point.GlobePointId)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsStash(this ControlPoint controlPoint, UserInfo userInfo)
        {
            foreach (var point in userInfo.Stashes.Points)
            {
                if (controlPoint.GlobeSector.Id == point.GlobePointId)
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Matches the sector Id against each companion's current PointId, so a point reads as
        /// patrolled while any companion is stationed on it.
        /// </summary>
        public static bool IsPatrolled(this ControlPoint controlPoint, UserInfo userInfo)
        {
            foreach (var companion in userInfo.Companions)
            {
                if (controlPoint.GlobeSector.Id == companion.PointId.CurrentValue)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
