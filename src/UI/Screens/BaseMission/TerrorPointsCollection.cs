/*
 * Shows a globe marker for each terror point in the reactive list that is reachable and still has
 * status New. In release or production builds, the point must also belong to a production-ready
 * terror. For each marker it shows, it subscribes to the point's status and removes the marker
 * once the status leaves New. The RemovePoint and Clear overrides dispose these extra
 * subscriptions along with the base removal.
 */
using System;
using System.Collections.Generic;
using static ServerSide.UserInfoComponents.TerrorInfo;
using ServerData;
using Yarx.Subjects;

namespace UI.Screens.BaseMission
{
    public sealed class TerrorPointsCollection : GlobePointsCollection<Point>
    {
        /// <summary>
        /// Holds one status subscription for each point that TryAddPoint accepted.
        /// </summary>
        private readonly Dictionary<Point, IDisposable> _terrorPointsSubscriptions = new Dictionary<Point, IDisposable>();
        public TerrorPointsCollection(
            ServerSide.UserInfo     userInfo,
            Storage                 storage,
            GlobeView               globeView,
            ReactiveList<Point>     reactiveCollection
        ) : base(userInfo, storage, globeView, reactiveCollection) { }
        protected override int GetPointId(Point element) => element.PointId;
        protected override bool TryAddPoint(ServerData.GlobePoints storagePoint, Point element, out GlobePoint globePoint)
        {
            Terror terror = _storage.Terrors[element.TerrorId];
            if (
                        !storagePoint.IsReachable(_userInfo) || 
                        (!terror.ProductionReady && (BuildConfig.IsRelease() || BuildConfig.IsProduction())) ||
                        element.Status.CurrentValue != Point.StatusE.New
                )
            {
                globePoint = null;
                return false;
            }

            globePoint = _globeView.AddPoint(storagePoint, terror);
            // Storing the subscription by point lets RemovePoint dispose it when the marker goes
            // away.
            _terrorPointsSubscriptions[element] = element.Status.Subscribe((status) => OnTerrorStatusChanged(element, status));

            return true;
        }

        private void OnTerrorStatusChanged(Point point, Point.StatusE status)
        {
            // A New status leaves the marker in place, and any other status removes it.
            if (status == Point.StatusE.New)
            {
                return;
            }

            RemovePoint(point);
        }

        protected override void RemovePoint(Point element)
        {
            base.RemovePoint(element);
            if (_terrorPointsSubscriptions.TryGetValue(element, out IDisposable disposable))
            {
                disposable.Dispose();
                _terrorPointsSubscriptions.Remove(element);
            }
        }

        protected override void Clear()
        {
            base.Clear();
            foreach (var pointStatusSubscription in _terrorPointsSubscriptions.Values)
            {
                pointStatusSubscription.Dispose();
            }

            _terrorPointsSubscriptions.Clear();
        }
    }
}
