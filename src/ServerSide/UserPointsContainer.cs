/*
 * Keeps a reactive list of a user's points in step with a keyed table in server data, plus a
 * lookup from each point's globe point id to the point. UpdateData drops points whose ids are
 * gone, updates the ones still present and creates the rest through the point type's Initialize.
 * Subclasses can filter out new points with CanAddPoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Yarx.Subjects;

namespace ServerSide
{
    public class UserPointsContainer<T> where T : IInitializablePoint<T>, IUserPoint, new()
    {
        private readonly string _pointsKey;

        protected UserPointsContainer(string key)
        {
            _pointsKey = key;
            Points = new ReactiveList<T>();
            UserPointByGlobePointId = new Dictionary<int, T>();
        }

        public ReactiveList<T> Points { get; private set; }
        public Dictionary<int, T> UserPointByGlobePointId { get; private set; }

        public void UpdateData(Dictionary<string, object> data)
        {
            // Without the key nothing changes; the points are kept, not cleared.
            if (!data.ContainsKey(_pointsKey))
            {
                return;
            }

            var needUpdate = false;
            var pointsData = JsonUtils.JsonGetHashtable(_pointsKey, data);
            var currentPoints = pointsData.Select(point => Utils.ConvertToInt(point.Key)).ToList();

            // Removal runs before the loop, so the update and add checks below see only points
            // still in the table.
            RemoveOldPoints(currentPoints);

            foreach (var element in pointsData)
            {
                // Every value must be an AmfData.CMixArray; any other type makes the cast throw.
                var mixArray = ((AmfData.CMixArray) element.Value).Dynamic;
                var pointId = Utils.ConvertToInt(element.Key);

                var itIsOldPoint = Points.Any(oldPoint => oldPoint.Id == pointId);
                if (itIsOldPoint)
                {
                    var oldPoint = Points.FirstOrDefault(m => m.Id == pointId);
                    // Only changes to existing points set the flag; adding or removing points
                    // alone sends no Updated command.
                    needUpdate |= oldPoint.Update(mixArray);
                }
                else if (CanAddPoint(mixArray))
                {
                    var newPoint = new T().Initialize(pointId, mixArray);
                    Points.Add(newPoint);

                    // A new point replaces any earlier map entry with the same globe point id.
                    UserPointByGlobePointId[newPoint.GlobePointId] = newPoint;
                }
            }

            if (needUpdate)
            {
                CommandsStreams.Main.OnNext("MinesServerInformations.Updated");
            }
        }

        /// <summary>
        /// Lets a container skip new points by their data; every point is added by default.
        /// </summary>
        protected virtual bool CanAddPoint(Dictionary<string, object> pointData)
        {
            return true;
        }

        private void RemoveOldPoints(List<int> currentPoints)
        {
            foreach (var point in Points)
            {
                var pointNotExistsInResult = !currentPoints.Contains(point.Id);
                if (pointNotExistsInResult && UserPointByGlobePointId.ContainsKey(point.GlobePointId))
                {
                    UserPointByGlobePointId.Remove(point.GlobePointId);
                }
            }

            Points.RemoveAll(mine => !currentPoints.Contains(mine.Id));
        }
    }
}
