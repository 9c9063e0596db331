/*
 * Mirrors a reactive list of user points as spawned globe points, keeping a map from each point's
 * Id to the object it created. The list subscription is made in the constructor and lives until
 * Dispose. NewList, Add and AddRange spawn points, Remove and Clear destroy them, and any other
 * command throws. After every handled command the "DronesServerInformations.Updated" command is
 * published, so drone displays rebuild against the new points.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using Yarx;
using Yarx.Subjects;
using Tools;
using UI.Screens.Common;
using UnityEngine;

namespace UI.Screens.BaseMission
{
public abstract class GlobePointController<T>: IDisposable where T: IUserPoint, IInitializablePoint<T>, new()
{
    private readonly CompositeDisposable _subscriptions;
    private readonly Dictionary<int, GlobePoint> _globePointByPointId = new Dictionary<int, GlobePoint>();
    protected readonly IPointController _pointController;
    private readonly IGlobePointProvider<T> _globePointProvider;

    public GlobePointController(IGlobePointProvider<T> pointProvider, IPointController pointController, ReactiveList<T> points)
    {
        _globePointProvider = pointProvider;
        _pointController = pointController;
        _subscriptions = new CompositeDisposable
        {
            points.Subscribe(OnPointsUpdate)
        };
    }

    protected void Initialize()
    {
    }

    private void OnPointsUpdate(ReactiveListCommand command, T[] points)
    {
        switch (command)
        {
            case ReactiveListCommand.NewList:
            case ReactiveListCommand.Add:
            case ReactiveListCommand.AddRange:
                // NewList is handled like an add; entries already in the map are not cleared
                // first.
                OnPointAdded(points);
                break;
            case ReactiveListCommand.Remove:
                OnPointRemoved(points);
                break;
            case ReactiveListCommand.Clear:
                // Clear destroys through the point controller directly, not through the
                // overridable DestroyPoint, and then empties the map.
                foreach (GlobePoint point in _globePointByPointId.Values)
                {
                    _pointController.DestroyPoint(point);
                }
                _globePointByPointId.Clear();
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(command), command, null);
        }
        
        CommandsStreams.Main.OnNext("DronesServerInformations.Updated");
    }

    private void OnPointAdded(T[] points)
    {
        Storage storage = Storage.GetStorage();
        foreach(T newPoint in points)
        {
            GameObject prefab = _globePointProvider.GetGlobePointPrefab(newPoint);
            // A point is skipped when the provider has no prefab for it or the storage has no
            // globe point with its GlobePointId, so it gets no map entry.
            if(prefab != null && storage.GlobePoints.ContainsKey(newPoint.GlobePointId))
            {
                GlobePoint point = _pointController.AddPoint(prefab, storage.GlobePoints[newPoint.GlobePointId]);
                _globePointByPointId[newPoint.Id] = point;
                // The subclass hook runs after the point is mapped, so GetGlobePoint already finds
                // it.
                OnPointAdded(point, newPoint);
            }
        }
    }

    protected virtual void OnPointAdded(GlobePoint point, T info)
    {
    }

    private void OnPointRemoved(T[] points)
    {
        foreach (T removePoint in points)
        {
            if (_globePointByPointId.ContainsKey(removePoint.Id))
            {
                DestroyPoint(_globePointByPointId[removePoint.Id]);
                _globePointByPointId.Remove(removePoint.Id);
            }
        }
    }

    protected virtual void DestroyPoint(GlobePoint globePoint)
    {
        _pointController.DestroyPoint(globePoint);
    }

    public virtual void Dispose()
    {
        // Only the list subscription is released; spawned points stay on the globe.
        _subscriptions.Dispose();
    }

    public GlobePoint GetGlobePoint(int pointId)
    {
        return _globePointByPointId.ContainsKey(pointId) ? _globePointByPointId[pointId] : null;
    }
}
}
