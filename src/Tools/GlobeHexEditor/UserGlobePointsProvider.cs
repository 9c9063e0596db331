/*
 * Answers which globe point ids belong to each sector type for the current user, combining
 * UserInfo state with Storage data. The constructor scans Storage.GlobeSectors once, caching the
 * base, citadel and tournament sectors. It also sorts mission sectors into main and additional
 * mission lists plus a mission-to-sector map. GetUserGlobePoints dispatches on the type to helpers
 * that filter the user's enemy bases, terrors, mines and missions, and GetPassedMissionsPoints
 * maps passed missions back to sector ids. Those caches are fixed at construction, while user
 * progress is read on each call.
 */
using System.Linq;
using System.Collections.Generic;
using ServerSide;
using System;
using ServerData;
using UnityEngine;
using UI.Screens.Citadel;
using UserInfoComponents = ServerSide.UserInfoComponents;

namespace Tools.GlobeHexEditor
{
    public class UserGlobePointsProvider : IUserGlobePointsProvider
    {
        private readonly UserInfo _userInfo;
        private Storage _storage;
        private GlobeSectors _blakeBase;
        private GlobeSectors _citadel;
        private GlobeSectors _tournament;

        /// <summary>
        /// Filled for every sector with a mission; AddNextMission relies on each mission in both
        /// lists having an entry here.
        /// </summary>
        private Dictionary<ServerData.Mission, GlobeSectors> _pointByMission = new Dictionary<Mission, GlobeSectors>();
        private List<ServerData.Mission> _missions = new List<Mission>();
        private List<ServerData.Mission> _additionalMissions = new List<Mission>();

        public UserGlobePointsProvider()
        {
            _userInfo = UserInfo.GetUserInfo();
            _storage = Storage.GetStorage();
            // A later sector of the same type overwrites an earlier one, so the last base, citadel
            // or tournament found is kept.
            foreach (var kvpGlobePoint in _storage.GlobeSectors)
            {
                var globePoint = kvpGlobePoint.Value;
                if (globePoint.Type == GlobeSectors.TypeE.@base)
                {
                    _blakeBase = globePoint;
                }
                
                if (globePoint.Type == GlobeSectors.TypeE.citadel)
                {
                    _citadel = globePoint;
                }
                
                if (globePoint.Type == GlobeSectors.TypeE.tournament)
                {
                    _tournament = globePoint;
                }

                // The type checks come first, so base, citadel and tournament are cached even
                // without a mission.
                if (globePoint.MissionId == null)
                    continue;

                if (globePoint.IsAddMission)
                {
                    _additionalMissions.Add(globePoint.MissionId);
                }
                else
                {
                    _missions.Add(globePoint.MissionId);
                }

                // Indexer assignment: a mission seen on two sectors maps to the last one instead
                // of throwing.
                _pointByMission[globePoint.MissionId] = globePoint;
            }
        }

        public List<int> GetPassedMissionsPoints()
        {
            var result = new List<int>();
            foreach (var mission in _userInfo.Missions)
            {
                var missionGlobeInfo = _storage.Missions[mission.Id];
                var isPassed = missionGlobeInfo.IsPassed(_userInfo);
                if (isPassed)
                {
                    // Passed missions with no globe sector yield null and are skipped.
                    var point = Assets.Scripts.Common.Utils.GetValueAlways(_pointByMission, missionGlobeInfo, null);
                    if (point == null)
                        continue;
                    result.Add(point.Id);
                }
            }

            return result;
        }

        private bool IsCitadelPassed() => _storage.CitadelSettings.Mission.IsPassed(_userInfo);

        private bool IsCitadelAttacked() => CitadelInfo.HasActiveEvent();

        public List<int> GetUserGlobePoints(GlobeSectorType type)
        {
            var points = new List<int>();
            switch (type)
            {
                case GlobeSectorType.Base:
                    // Throws NullReferenceException when no base sector was found in the
                    // constructor.
                    points.Add(_blakeBase.Id);
                    break;
                case GlobeSectorType.Tournament:
                    // All three conditions are needed: with PvpUnlockLevel 10, a level 9 user gets
                    // no tournament point even if the sector is reachable.
                    if (_userInfo.Level.CurrentValue >= _storage.PvpSettings.PvpUnlockLevel && _tournament != null && _tournament.IsReachable(_userInfo))
                    {
                        points.Add(_tournament.Id);
                    }
                    break;
                // Enemy bases are split by two flags: non-revenge unreachable here, non-revenge
                // reachable for EnemyBase, and both reachabilities for Revenge, with reachable ids
                // first.
                case GlobeSectorType.EnemyBaseNotReachable:
                    AddEnemyBasePoints(points, false, false);
                    break;
                case GlobeSectorType.EnemyBase:
                    AddEnemyBasePoints(points, false, true);
                    break;
                case GlobeSectorType.Revenge:
                    AddEnemyBasePoints(points, true, true);
                    AddEnemyBasePoints(points, true, false);
                    break;
                case GlobeSectorType.Terror:
                    AddTerrorPoints(points);
                    break;
                case GlobeSectorType.FailedTerror:
                    points.AddRange(_userInfo.FailedTerrors.Points.Select(point => point.GlobePointId));
                    break;
                case GlobeSectorType.Stashes:
                    points.AddRange(_userInfo.Stashes.Points.Select(point => point.GlobePointId));
                    break;
                case GlobeSectorType.Patrol:
                    points.AddRange(_userInfo.Patrol.Points.Select(point => point.GlobeSector.Id));
                    break;
                case GlobeSectorType.Mission:
                    AddNextMission(_missions, points);
                    break;
                case GlobeSectorType.AdditionalMission:
                    AddNextMission(_additionalMissions, points);
                    break;
                case GlobeSectorType.MineExhausted:
                    GetActiveMine(points, true);
                    break;
                case GlobeSectorType.MineActive:
                    GetActiveMine(points, false);
                    break;
                case GlobeSectorType.MineInactive:
                    // Returns a list built from Storage.Mines rather than from the user's own
                    // mines.
                    return GetInactiveMines();
                case GlobeSectorType.MineUnderAttack:
                    // Attacked mines count only when their sector's mission is passed.
                    var minesUnderAttack = _userInfo.Mines.Points
                        .Where(mineInfo => IsActiveMineUnderAttack(mineInfo, true))
                        .Select(mineInfo => mineInfo.GlobePointId);
                    points.AddRange(minesUnderAttack);
                    break;
                case GlobeSectorType.CitadelDefault:
                    // IsCitadelAttacked splits the passed citadel between CitadelDefault and
                    // CitadelEvent, so at most one of them returns its id.
                    if (IsCitadelPassed() && !IsCitadelAttacked())
                    {
                        points.Add(_citadel.Id);
                    }

                    break;
                case GlobeSectorType.CitadelEvent:
                    if (IsCitadelPassed() && IsCitadelAttacked())
                    {
                        points.Add(_citadel.Id);
                    }

                    break;
                default:
                    // Reached only by values outside the cases above.
                    throw new NotSupportedException();
            }

            return points;
        }

        /// <summary>
        /// Mines whose sector has no mission or an unpassed mission are excluded; IsPassed is
        /// called with the user info.
        /// </summary>
        private bool IsActiveMineUnderAttack(UserInfoComponents.MineInfo mineInfo, bool isUnderAttack)
        {
            var isMineUnderAttack = mineInfo.AttackInformation.IsAttacked.CurrentValue;
            var mineMission = _storage.GlobeSectors[mineInfo.GlobePointId].MissionId;
            // isUnderAttack picks the side: true keeps attacked mines, false keeps mines not
            // attacked; the mission test applies to both.
            return isMineUnderAttack == isUnderAttack && mineMission != null && mineMission.IsPassed(_userInfo);
        }

        private void GetActiveMine(List<int> points, bool isExhausted)
        {
            // At depth 0 neither active nor exhausted mines are reported.
            if (_userInfo.DepthLevel.CurrentValue == 0)
                return;

            var minesNotUnderAttack = _userInfo.Mines.Points
                .Where(mineInfo => IsActiveMineUnderAttack(mineInfo, false));

            points.AddRange(minesNotUnderAttack
                .Where(mine =>
                {
                    var depth = _userInfo.DepthLevel.CurrentValue;
                    var totalCapacity = mine.GetTotalCapacity(depth);
                    // Example: total 100 and Capacity 100 give digged 0; with MinedCount 0 the
                    // mine is empty and lands in MineExhausted. Capacity 60 gives digged 40, and
                    // the mine lands in MineActive.
                    var digged = totalCapacity - mine.Capacity;
                    var minedCount = mine.MinedCount.CurrentValue;
                    var isEmpty = digged <= 0 && !(minedCount > 0);
                    return isEmpty && isExhausted || !isEmpty && !isExhausted;
                })
                .Select(point => point.GlobePointId));
        }

        private void AddTerrorPoints(List<int> points)
        {
            // Only terrors whose status is New are listed.
            var terrors = _userInfo.TerrorInfo.Points.Where(terror =>
                terror.Status.CurrentValue == UserInfoComponents.TerrorInfo.TerrorPoint.StatusE.New);
            points.AddRange(terrors.Select(point => point.GlobePointId));
        }

        private void AddEnemyBasePoints(List<int> points, bool isRevenge, bool isReachable)
        {
            var enemyBases = _userInfo.EnemyBases.Points.Where(eb => eb.IsRevenge == isRevenge &&
                                                                     IsReachable(eb.GlobePointId) == isReachable);
            points.AddRange(enemyBases.Select(point => point.GlobePointId));
        }

        /// <summary>
        /// Looks up the enemy base's sector in storage and asks it whether the user can reach it.
        /// </summary>
        private bool IsReachable(int globePointId) => _storage.GlobeSectors[globePointId].IsReachable(_userInfo);

        private List<int> GetInactiveMines()
        {
            var points = new List<int>();
            // Walks every mine in storage, not the user's mines.
            foreach (var minePair in _storage.Mines)
            {
                var sector = minePair.Value.Sector;
                var hasMission = sector.MissionId != null;
                if (hasMission)
                {
                    // A mined sector counts as inactive when its mission is unpassed and it has a
                    // previous mission that is also unpassed. An unpassed mission with no PrevId
                    // is left out, and sectors with no mission are always included.
                    var missionNotReached = !sector.MissionId.IsPassed(_userInfo) &&
                                            sector.MissionId.PrevId != null &&
                                            !sector.MissionId.PrevId.IsPassed(_userInfo);
                    if (missionNotReached)
                    {
                        points.Add(sector.Id);
                    }
                }
                else
                {
                    points.Add(sector.Id);
                }
            }

            return points;
        }

        private void AddNextMission(List<Mission> missions, List<int> points)
        {
            foreach (var mission in missions)
            {
                // Every mission the check reports as available is added, in the constructor's scan
                // order, not only the first.
                var isAvailable = mission.IsAvailableToPlay(_userInfo);
                if (isAvailable)
                {
                    // The lookup cannot miss: each listed mission got its map entry in the
                    // constructor.
                    points.Add(_pointByMission[mission].Id);
                }
            }
        }
    }
}
