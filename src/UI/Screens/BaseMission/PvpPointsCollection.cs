/*
 * Shows at most one PvP marker on the globe, driven by the user's PvP challenge activity flag. On
 * each change of the flag, it adds a marker for the challenge's point id if the flag is true and
 * storage knows that point. Otherwise it removes the current marker. It then publishes the base
 * visibility-update event.
 */
using System;

namespace UI.Screens.BaseMission
{ 
    public sealed class PvpPointsCollection : GlobePointsCollection
    {
        private ServerData.GlobePoints _pvpPoint;
        private GlobePoint _pvpPointView;

        private readonly ServerData.Storage _storage;
        private readonly GlobeView _globeView;

        private IDisposable _subscription;

        public PvpPointsCollection(
            ServerSide.UserInfo userInfo,
            ServerData.Storage  storage,
            GlobeView           globeView)
        {
            _storage = storage;
            _globeView = globeView;

            // This subscription is what adds or removes the marker, and Dispose releases it before
            // removing the marker.
            _subscription = userInfo.PvpChallenge.IsActive.Subscribe(OnPvpStateChanged);
        }

        public override bool IsVisible =>  _pvpPoint != null;
        public override GlobePoint TargetGlobePoint => _pvpPointView;

        public override void Dispose()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscription);
            RemovePvpPoint();
        }

        public override void TogglePointsVisibility(bool visible, bool immediate)
        {
            if (_pvpPointView == null)
            {
                return;
            }
            ToggleVisibility(_pvpPointView, visible, immediate);
        }

        private void OnPvpStateChanged(bool isActive)
        {
            // The point id is read from the global user info instance, not from the constructor
            // argument.
            int pointId = ServerSide.UserInfo.GetUserInfo().PvpChallenge.PointId.CurrentValue;

            if (isActive && _storage.GlobePoints.TryGetValue(pointId, out var pvpPointServerData))
            {
                AddPvpPoint(pvpPointServerData);
            }
            else
            {
                // Also taken when the challenge is active but its point id is missing from
                // storage.
                RemovePvpPoint();
            }

            CommandsStreams.Main.OnNext(EVENT_UPDATE_POINTS_VISIBILITY, false);
        }
        
        private void AddPvpPoint(ServerData.GlobePoints pvpPoint)
        {
            _pvpPoint = pvpPoint;
            _pvpPointView = _globeView.AddPoint(pvpPoint, ServerData.GlobePoints.TypeE.pvp);
        }

        private void RemovePvpPoint()
        {
            // Does nothing when no marker is shown, so both Dispose and an inactive update can
            // call it.
            if (_pvpPoint == null)
            {
                return;
            }
            _globeView.RemovePoint(_pvpPointView);
            _pvpPoint = null;
        }
    }
}
