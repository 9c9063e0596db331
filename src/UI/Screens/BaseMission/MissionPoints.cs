/*
 * Shows a globe point for each stored mission the user can play and maps globe point data back to
 * its mission. After construction, points update on the "UserInfo.MissionsUpdated" command. The
 * constructor spawns nothing, so UpdateMissionPoints must be called to show anything before that
 * command arrives. Each update first destroys points of missions that are no longer playable, then
 * adds points for newly playable ones, so missions already shown keep their objects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Assets.Scripts.ServerData;
using ServerData;
using Yarx;
using Yarx.Subjects;
using ServerSide;
using UI.Screens.Common;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace UI.Screens.BaseMission
{
public class MissionPoints: IDisposable
{
    /// <summary>
    /// Forward map from each mission to its spawned point; RemoveNotVisibleMissions uses it to find
    /// what to destroy.
    /// </summary>
    private readonly Dictionary<Mission, GlobePoint> _shownMissions = new Dictionary<Mission, GlobePoint>();
    /// <summary>
    /// Reverse map keyed by the spawned point's Data, so a selected globe point can be resolved to
    /// its mission.
    /// </summary>
    private readonly Dictionary<GlobePoints, Mission> _missionByGlobePoint = new Dictionary<GlobePoints, Mission>();
    private IPointController _pointController;
    private CompositeDisposable _subscriptions;
    private GameObject _missionsPrefab;

    public MissionPoints(GameObject missionsPrefab, IPointController pointController)
    {
        _missionsPrefab = missionsPrefab;
        _pointController = pointController;
        _subscriptions = new CompositeDisposable
        {
            CommandsStreams.Main.Subscribe("UserInfo.MissionsUpdated", UpdateMissionPoints)
        };
    }

    public void UpdateMissionPoints()
    {
        Storage serverStorage = Storage.GetStorage();
        UserInfo userInfo = UserInfo.GetUserInfo();
        // Whether a mission is playable is decided by Mission.IsAvailableToPlay for the current
        // user.
        List<Mission> allVisibleMissions = serverStorage.Missions.Values.Where(mission => mission.IsAvailableToPlay(userInfo)).ToList();
        RemoveNotVisibleMissions(allVisibleMissions);
        
        foreach (Mission mission in allVisibleMissions)
        {
            if (!_shownMissions.ContainsKey(mission))
            {
                GlobePoint globePoint = _pointController.AddPoint(_missionsPrefab, mission.Point);
                _shownMissions[mission] = globePoint;
                _missionByGlobePoint[globePoint.Data] = mission;
            }
        }
    }

    [Conditional("UNITY_EDITOR")]
    private void CheckMissionPoints(List<Mission> allVisibleMissions)
    {
        HashSet<GlobePoints> usedPoints = new HashSet<GlobePoints>();

        for (var i = 0; i < allVisibleMissions.Count; i++)
        {
            if (usedPoints.Contains(allVisibleMissions[i].Point) == false)
            {
                usedPoints.Add(allVisibleMissions[i].Point);
            }
            else
            {
                Debug.LogError("2+ missions try to use point " +
                               allVisibleMissions[i].Point.Id +
                               ". Mission " + allVisibleMissions[i].Id + " will be hidden");
                allVisibleMissions.RemoveAt(i);
                i--;
            }
        }
    }

    private void RemoveNotVisibleMissions(List<Mission> allVisibleMissions)
    {
        // Removals are gathered first because removing from _shownMissions while enumerating its
        // keys would throw.
        List<Mission> missionToRemove = new List<Mission>();
        foreach (Mission shownMission in _shownMissions.Keys)
        {
            if(allVisibleMissions.Contains(shownMission) == false)
            {
                missionToRemove.Add(shownMission);
            }
        }
        
        for (int i = 0; i < missionToRemove.Count; i++)
        {
            Mission mission = missionToRemove[i];
            GlobePoint globePoint = _shownMissions[mission];
            _pointController.DestroyPoint(globePoint);
            _shownMissions.Remove(mission);
            // Both maps are kept in step; an entry left in one would return a destroyed point or a
            // stale mission.
            _missionByGlobePoint.Remove(globePoint.Data);
        }
    }

    public Mission GetMissionAtGlobePoint(GlobePoints point)
    {
        // Returns null when no shown mission uses the point.
        return _missionByGlobePoint.ContainsKey(point) ? _missionByGlobePoint[point] : null;
    }

    public void Dispose()
    {
        // Only the command subscription ends; shown points remain on the globe.
        _subscriptions.Dispose();
    }
}
}
