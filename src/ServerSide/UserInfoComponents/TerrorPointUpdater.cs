/*
 * Provides one updater for each control point type. Each updater pairs a membership check from
 * PatrolPointExtension with the GlobePoints type it writes into the point's observable Type.
 */
using ServerData;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
    public sealed class TerrorPointUpdater : IControlPointUpdater
    {
        public bool CanUpdate(UserInfo userInfo, ControlPoint point)
        {
            return point.IsTerror(userInfo);
        }

        public void Update(ControlPoint point)
        {
            point.Type.OnNext(GlobePoints.TypeE.terror);
        }
    }
    
    public sealed class FailedTerrorPointUpdater : IControlPointUpdater
    {
        public bool CanUpdate(UserInfo userInfo, ControlPoint point)
        {
            return point.IsFailedTerror(userInfo);
        }

        public void Update(ControlPoint point)
        {
            point.Type.OnNext(GlobePoints.TypeE.terrorFailed);
        }
    }

    public sealed class StashPointUpdater : IControlPointUpdater
    {
        public bool CanUpdate(UserInfo userInfo, ControlPoint point)
        {
            return point.IsStash(userInfo);
        }

        public void Update(ControlPoint point)
        {
            point.Type.OnNext(GlobePoints.TypeE.stash);
        }
    }

    public sealed class DefaultPointUpdater : IControlPointUpdater
    {
        /// <summary>
        /// Always matches, so the patrol type is applied whenever this updater runs.
        /// </summary>
        public bool CanUpdate(UserInfo userInfo, ControlPoint point)
        {
            return true;
        }

        public void Update(ControlPoint point)
        {
            point.Type.OnNext(GlobePoints.TypeE.patrol);
        }
    }
}
