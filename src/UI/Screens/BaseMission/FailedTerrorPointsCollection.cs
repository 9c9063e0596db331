/*
 * Turns failed terror entries into globe markers keyed by their globe point id, placing a
 * failed-terror marker only for a reachable point whose entry has not sent a drone.
 */
using Yarx.Subjects;
using ServerData;
using ServerSide;

namespace UI.Screens.BaseMission
{
    public sealed class FailedTerrorPointsCollection : GlobePointsCollection<FailedTerrorInfo>
    {
        public FailedTerrorPointsCollection(UserInfo userInfo, Storage storage, GlobeView globeView, ReactiveList<FailedTerrorInfo> reactiveCollection)
            : base(userInfo, storage, globeView, reactiveCollection) { }

        protected override int GetPointId(FailedTerrorInfo element)
        {
            return element.GlobePointId;
        }

        protected override bool TryAddPoint(GlobePoints storagePoint, FailedTerrorInfo element, out GlobePoint globePoint)
        {
            // Either condition alone skips the marker. An unreachable point, or an entry with
            // HasSentDrone set, returns false with a null marker.
            if (!storagePoint.IsReachable(_userInfo) || element.HasSentDrone)
            {
                globePoint = null;
                return false;
            }

            globePoint = _globeView.AddPoint(storagePoint, GlobePoints.TypeE.terrorFailed);
            return true;
        }
    }
}
