/*
 * Places the user's failed terrors on the globe as drone points, choosing prefabs through
 * FailedTerrorGlobePointProvider. Each added point's TerrorPoint component is initialized with its
 * info. A "TerrorPoint.hidden" command makes the point controller destroy the matching GlobePoint.
 */
using System;
using Assets.Scripts.Common;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.Globe;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.BaseMission
{
    public class FailedTerrorGlobePoints : DroneGlobePointController<FailedTerrorInfo>
    {
        private CompositeDisposable _subscriptions;

        public FailedTerrorGlobePoints(UserInfo userInfo, GlobeUIController.TerrorPointItem[] failedPrefab,
            IPointController pointController) : base(new FailedTerrorGlobePointProvider(failedPrefab), pointController,
            userInfo.FailedTerrors.Points)
        {
            _subscriptions = new CompositeDisposable()
            {
                CommandsStreams.Main.Subscribe<TerrorPoint>("TerrorPoint.hidden", DestroyTerrorPoint)
            };
        }

        public override DronePointType Type => DronePointType.FailedTerror;

        private void DestroyTerrorPoint(TerrorPoint terrorPoint)
        {
            _pointController.DestroyPoint(terrorPoint.gameObject.GetComponent<GlobePoint>(), true);
        }

        protected override void DestroyPoint(GlobePoint globePoint)
        {
            // Removal of a failed terror point goes through its TerrorPoint component instead of
            // the base behaviour.
            globePoint.GetComponent<TerrorPoint>().ShowDestroing(false);
        }

        public override void Dispose()
        {
            // The base part is disposed first, then the hidden-command subscription.
            base.Dispose();
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        protected override void OnPointAdded(GlobePoint point, FailedTerrorInfo info)
        {
            base.OnPointAdded(point, info);
            point.GetComponent<TerrorPoint>().Initialize(info);
        }
    }
}
