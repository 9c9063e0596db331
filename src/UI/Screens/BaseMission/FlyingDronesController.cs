/*
 * Keeps one pooled drone object on the globe for each in-flight drone in the user's server data,
 * each following a path from the base point to its target. SetPointContainers and SetBasePoint
 * must both have been called, and the server time must be valid, before UpdateDrones does
 * anything; until then each call simply returns. UpdateDrones runs on enable, after each setter,
 * on the "DronesServerInformations.Updated" command and on each change of time validity. It spawns
 * drones that began flying, returns landed ones to the pool, then turns each path toward or away
 * from its target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.Common;
using UnityEngine;
using Yarx;

namespace UI.Screens.BaseMission
{
public class FlyingDronesController : MonoBehaviour
{
    [SerializeField] private FlyingDrone _flyingDrone;
    [SerializeField] private DronePathsContainer _pathsContainer;
    /// <summary>
    /// Drones currently shown; each one holds the DroneInfo it was created for and the path it
    /// uses.
    /// </summary>
    private readonly List<FlyingDrone> _flyingDrones = new List<FlyingDrone>();

    private MonoBehaviourPool<FlyingDrone> _flyingDronesPool;

    private IDroneGlobePointContainer[] _pointContainers;

    private DronesServerInformations _drones;
    private CompositeDisposable _subscriptions;

    public void SetPointContainers(params IDroneGlobePointContainer[] dronePointContainers)
    {
        // Drone data is read here together with the containers, so the null check on
        // _pointContainers in UpdateDrones also covers _drones.
        _drones = UserInfo.GetUserInfo().Drones;
        _pointContainers = dronePointContainers;
        UpdateDrones();
    }

    public void SetBasePoint(GlobePoint baseGlobePoint)
    {
        _pathsContainer.Initialize(baseGlobePoint);
        UpdateDrones();
    }

    private void Awake()
    {
        // Awake runs before OnEnable, so the pool exists before the first UpdateDrones call can
        // take from it.
        _flyingDronesPool = new MonoBehaviourPool<FlyingDrone>(_flyingDrone, transform);
    }

    private void CreateSubscriptions()
    {
        // Any earlier set is cleared first, so a second call does not leave duplicate handlers.
        DisposeSubscriptions();
        _subscriptions = new CompositeDisposable
        {
            CommandsStreams.Main.Subscribe("DronesServerInformations.Updated", UpdateDrones),
            TimeManager.Get().IsValidDate.Subscribe(_ => UpdateDrones())
        };
    }

    private void UpdateDrones()
    {
        TimeManager time = TimeManager.Get();
        if (!_pathsContainer.IsInitialized || _pointContainers == null || _pointContainers.Length == 0
            || !time.IsValidDate.CurrentValue) return;
        CreateNewFlyingDrones();

        ReleaseUnusedDronesAndPaths();

        UpdatePathsDirections();
    }

    private void OnEnable()
    {
        CreateSubscriptions();
        UpdateDrones();
    }

    private void OnDisable()
    {
        DisposeSubscriptions();
    }

    private void DisposeSubscriptions()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    private void CreateNewFlyingDrones()
    {
        // A drone is created only if its info is in flight and no shown drone already holds that
        // same info, compared with ==.
        for (int i = 0; i < _drones.DroneInfos.Count; i++)
        {
            DroneInfo droneInfo = _drones.DroneInfos[i];
            var alreadyExistFlyingDrone = _flyingDrones.Any(flyingDrone => flyingDrone.Info == droneInfo);
            bool needCreateNewDrone = droneInfo.IsInFlight && !alreadyExistFlyingDrone;
            if (needCreateNewDrone)
            {
                GlobePoint pointToFly = GetGlobePoint(droneInfo.TargetPointId, droneInfo.Target);
                FlyingDrone flyingDrone = _flyingDronesPool.Take();
                DronePath path = _pathsContainer.GetPath(pointToFly);
                flyingDrone.Initialize(droneInfo, path);
                _flyingDrones.Add(flyingDrone);
            }
        }
    }

    private GlobePoint GetGlobePoint(int targetId, DronePointType type)
    {
        // Returns the point from the first container of the matching type that knows the id, or
        // null when none does.
        foreach (IDroneGlobePointContainer t in _pointContainers)
        {
            if (t.Type != type) continue;
            GlobePoint point = t.GetGlobePoint(targetId);
            if (point != null) return point;
        }
        return null;
    }

    private void ReleaseUnusedDronesAndPaths()
    {
        for (var i = 0; i < _flyingDrones.Count; i++)
        {
            FlyingDrone flyingDrone = _flyingDrones[i];
            if (flyingDrone.Info.IsInFlight) continue;
            // The path goes back to the container only when no drone still in flight uses it; for
            // example, if landed drone A and flying drone B share path P, A returns to the pool
            // but P stays.
            var needEvacuateDrone = _flyingDrones.Any(
                                        drone => drone.Path == flyingDrone.Path && drone.Info.IsInFlight) == false;
            if (needEvacuateDrone)
            {
                _pathsContainer.ReleasePath(flyingDrone.Path);
            }
            _flyingDronesPool.Release(flyingDrone);
            _flyingDrones.RemoveAt(i);
            // Steps back because RemoveAt shifted the next drone into index i.
            i--;
        }
    }

    private void UpdatePathsDirections()
    {
        // A path shared by several drones appears once per drone, and the direction check is
        // recomputed on each visit.
        IEnumerable<DronePath> dronePaths = _flyingDrones.Select(drone => drone.Path);

        foreach (DronePath path in dronePaths)
        {
            // A path should face the mine when any drone on it has IsFlightTo set, and it is
            // reversed when that differs from IsDirectionToMine.
            var needToReverse = _flyingDrones.Any(
                                    drone => drone.Path == path && drone.Info.IsFlightTo) != path.IsDirectionToMine;
            if (needToReverse)
            {
                path.ReversePath();
            }
        }
    }
}
}
