/*
 * Keeps a single citadel marker on the globe in step with three CitadelAttack flags. The
 * constructor merges the flags through a logical-and combiner. Each merged value either adds the
 * marker at the sector from storage or removes it, and then broadcasts a points-visibility update.
 * _citadelPoint and _citadelPointView are set and cleared together, so IsVisible and
 * TargetGlobePoint always agree. Dispose stops the flag stream before removing the marker.
 */
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using Yarx.Extentions;

namespace UI.Screens.BaseMission
{
    public sealed class CitadelPointsCollection : GlobePointsCollection
    {
        private readonly Storage _storage;
        private readonly GlobeView _globeView;
        private CitadelAttack _citadelAttack;

        private GlobeSectors _citadelPoint;
        private GlobeHex _citadelPointView;
        private System.IDisposable _subscription;

        public CitadelPointsCollection(UserInfo userInfo, Storage storage, GlobeView globeView)
        {
            _storage = storage;
            _globeView = globeView;
            _citadelAttack = new CitadelAttack();

            // The combiner is a logical and over the flags, and every merged value goes to
            // OnCitadelPointStateChange.
            _subscription = Observable.CombineLatest<bool>((a, b) => a && b,
                    _citadelAttack.IsUnviewed, _citadelAttack.IsAvailable, _citadelAttack.IsActive)
                .Subscribe(OnCitadelPointStateChange);
        }

        public override GlobeHex TargetGlobePoint => _citadelPointView;

        public override bool IsVisible => _citadelPoint != null;

        public override void Dispose()
        {
            // The subscription is disposed first so that no late flag value can re-add the marker
            // after RemoveCitadelPoint has run.
            Utils.DisposeAndSetNull(ref _subscription);
            Utils.DisposeAndSetNull(ref _citadelAttack);
            RemoveCitadelPoint();
        }

        public override void TogglePointsVisibility(bool visible, bool immediate)
        {
            // There is nothing to toggle until AddCitadelPoint has created a view.
            if (_citadelPointView == null) return;

            ToggleVisibility(_citadelPointView, visible, immediate);
        }

        private void OnCitadelPointStateChange(bool isVisible)
        {
            if (isVisible)
            {
                AddCitadelPoint(_storage.CitadelSettings.GlobeSector);
            }
            else
            {
                RemoveCitadelPoint();
            }

            // The broadcast is sent after both adding and removing, so listeners always see the
            // new marker state.
            CommandsStreams.Main.OnNext(EVENT_UPDATE_POINTS_VISIBILITY, false);
        }

        private void AddCitadelPoint(GlobeSectors citadelPoint)
        {
            _citadelPoint = citadelPoint;
            _citadelPointView = _globeView.AddPoint(citadelPoint, GlobePoints.TypeE.citadel);
        }

        private void RemoveCitadelPoint()
        {
            // Once the marker has been removed, later calls do nothing, so Dispose can follow a
            // hide without touching the globe twice.
            if (_citadelPoint == null) return;

            _globeView.RemovePoint(_citadelPointView);
            _citadelPointView = null;
            _citadelPoint = null;
        }
    }
}
