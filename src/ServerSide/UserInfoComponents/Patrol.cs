/*
 * Maintains the list of patrol points on the globe from user data. Each update first refreshes the
 * patrolled-stash container, then rebuilds the points if any related field is present. Stash
 * entries set end times on their sectors, and sectors of passed missions are added or removed by
 * sector type. Each point's patrolling flag is then recomputed from companion positions. Points
 * holds PatrolInfo objects, matched by their GlobeSector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using UnityEngine;
using Yarx;
using Subjects = Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
    public class Patrol
    {
        private const string STASHES_KEY = "stashes";

        private readonly PatrolledStashes _patrolledStashes = new PatrolledStashes();

        /// <summary>
        /// Any of these top-level fields in an update triggers a rebuild of the points.
        /// </summary>
        private readonly List<string> _relatedFields = new List<string>
        {
            STASHES_KEY,
            "terrors",
            "failedTerrors",
            "items",
            "drones"
        };

        public readonly Subjects.ReactiveList<PatrolInfo> Points = new Subjects.ReactiveList<PatrolInfo>();

        public void UpdateData(Storage storage, UserInfo userInfo, Dictionary<string, object> data)
        {
            _patrolledStashes.UpdateData(data);
            if (_relatedFields.Any(data.ContainsKey))
            {
                UpdatePoints(storage, userInfo);
            }
        }

        private void UpdatePoints(Storage storage, UserInfo userInfo)
        {
            var patrolledStashes = _patrolledStashes.Points;
            // Every patrolled stash gets a point, created if needed, stamped with the stash's end
            // time.
            foreach (var patrolledStash in patrolledStashes)
            {
                var globeSector = storage.GlobeSectors[patrolledStash.GlobePointId];
                TryUpdatePatrolPoint(globeSector, patrolledStash.EndTime);
            }

            // Only sectors of passed missions are collected, with duplicates removed so each
            // sector is checked once.
            var sectorsWithPassedMissions = userInfo.Missions
                .Select(progress => storage.Missions[progress.Id])
                .Where(mission => mission.IsPassed(userInfo))
                .Select(mission => mission.Sector)
                .Distinct();
            foreach (var sector in sectorsWithPassedMissions)
            {
                if (sector == null)
                {
                    Debug.LogWarning("Sector is null");
                    continue;
                }
                var sectorType = sector.GetCurrentType();
                // Sectors of these types gain a point, patrol sectors keep whatever point they
                // have, and any other type loses its point.
                if (sectorType.IsOneOf(GlobePoints.TypeE.None, GlobePoints.TypeE.fake, GlobePoints.TypeE.terrorFake))
                {
                    TryAddPatrolPoint(sector);
                    continue;
                }
                if (sectorType != GlobePoints.TypeE.patrol)
                {
                    TryRemovePatrolPoint(sector);
                }
            }

            foreach (var patrolInfo in Points)
            {
                // A point is patrolling when any companion currently stands on its sector.
                patrolInfo.IsPatrolling.OnNext(
                    userInfo.Companions.Any(companion => companion.PointId.CurrentValue == patrolInfo.GlobeSector.Id));
            }
        }

        private PatrolInfo TryAddPatrolPoint(GlobeSectors sector)
        {
            var hasPoint = Points.Any(point => point.GlobeSector == sector);
            // Returns null when the sector already has a point, so callers that need the point
            // must look it up first.
            if (hasPoint) return null;
            var newPoint = new PatrolInfo(sector);
            Points.Add(newPoint);
            return newPoint;
        }

        private void TryUpdatePatrolPoint(GlobeSectors sector, DateTime endTime)
        {
            // Find runs first, so the add branch runs only when no point exists, and then its
            // result is non-null.
            var patrolPoint = Points.Find(point => point.GlobeSector == sector) ?? TryAddPatrolPoint(sector);
            patrolPoint.EndTime = endTime;
        }

        private void TryRemovePatrolPoint(GlobeSectors sector)
        {
            Points.RemoveAll(point => point.GlobeSector == sector);
        }

        private sealed class PatrolledStashes : UserPointsContainer<PatrolledStashInfo>
        {
            public PatrolledStashes() : base(STASHES_KEY)
            {
            }

            /// <summary>
            /// Accepts a stash entry when it has no reward or its time is not valid, as judged by
            /// StashInfo.
            /// </summary>
            protected override bool CanAddPoint(Dictionary<string, object> pointData)
            {
                return !StashInfo.HasReward(pointData) || !StashInfo.HasValidTime(pointData);
            }
        }
    }

    public sealed class PatrolInfo
    {
        public PatrolInfo(GlobeSectors globeSector)
        {
            GlobeSector = globeSector;
            IsPatrolling = new Subjects.UnityBehavior<bool>(false);
        }

        public GlobeSectors GlobeSector { get; private set; }
        public DateTime EndTime { get; set; }
        public Subjects.UnityBehavior<bool> IsPatrolling { get; private set; }
    }

    public sealed class PatrolledStashInfo : IInitializablePoint<PatrolledStashInfo>, IUserPoint
    {
        public int Id { get; private set; }
        public int GlobePointId { get; private set; }
        public DateTime EndTime { get; private set; }

        public PatrolledStashInfo Initialize(int id,
            Dictionary<string, object> data)
        {
            Id = id;
            Update(data);
            return this;
        }

        public bool Update(Dictionary<string, object> data)
        {
            GlobePointId = JsonUtils.JsonGetInt("point", data);
            // The end time is read from the "timeStart" field as Unix seconds.
            EndTime = Utils.CreateFromUnixTime(JsonUtils.JsonGetInt("timeStart", data));
            return false;
        }
    }
}
