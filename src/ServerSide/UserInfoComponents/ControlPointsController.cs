/*
 * Keeps the observable list of control points in step with the user's data. UpdatePointsData picks
 * the work from the keys in a server response: missions rebuild the list, terrors, stashes or
 * failed terrors refresh the types, and items refresh the patrolled flags.
 */
using System.Collections.Generic;
using System.Linq;
using ServerData;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
    public class ControlPointsController
    {
        private readonly Patrol _patrol;
        private readonly ControlPointUpdater _controlPointUpdater = new ControlPointUpdater();

        private readonly ReactiveList<ControlPoint> _points = new ReactiveList<ControlPoint>();

        public ControlPointsController(Patrol patrol)
        {
            _patrol = patrol;
        }

        public ReactiveList<ControlPoint> Points => _points;

        private void UpdatePointsData(Storage storage, UserInfo userInfo, Dictionary<string, object> data)
        {
            if (data.ContainsKey("missions"))
            {
                UpdatePointsCollection(storage, userInfo);
            }

            if (data.ContainsKey("terrors") || data.ContainsKey("stashes") || data.ContainsKey("failedTerrors"))
            {
                UpdateExistingPointsType(userInfo);
            }

            if (data.ContainsKey("items"))
            {
                UpdateExistingPointsPatrolState(userInfo);
            }
        }

        private void UpdatePointsCollection(Storage storage, UserInfo userInfo)
        {
            // Sectors come from the user's missions that the stored mission data reports as
            // passed; a mission id missing from storage.Missions fails at this lookup.
            var completedSectors = userInfo.Missions.Select(progress => storage.Missions[progress.Id])
                .Where(mission => mission.IsPassed(userInfo)).Select(mission => mission.Sector);
            // A working copy of the current points; anything still in it after the loop belongs to
            // no passed mission and is removed.
            var points = Points.ToList();
            foreach (var sector in completedSectors)
            {
                // Matched by reference, not by value.
                var point = points.Find(existing => (object)existing.GlobeSector == sector);
                if (point != null)
                {
                    points.Remove(point);
                }
                else
                {
                    // New points start as patrol and not patrolled until the type and patrol
                    // refreshes run.
                    Points.Add(new ControlPoint(sector));
                }
            }

            foreach (var controlPoint in points)
            {
                Points.Remove(controlPoint);
            }
        }

        private void UpdateExistingPointsType(UserInfo userInfo)
        {
            foreach (var controlPoint in Points)
            {
                _controlPointUpdater.Update(userInfo, controlPoint);
            }
        }

        private void UpdateExistingPointsPatrolState(UserInfo userInfo)
        {
            foreach (var controlPoint in Points)
            {
                controlPoint.Patrolled.OnNext(controlPoint.IsPatrolled(userInfo));
            }
        }
    }
}
