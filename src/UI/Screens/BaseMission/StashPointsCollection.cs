/*
 * Plugs entries from the user's reactive stash list into the generic globe-point collection,
 * mapping each entry to its storage globe point through GlobePointId.
 */
namespace UI.Screens.BaseMission
{
    public sealed class StashPointsCollection : GlobePointsCollection<ServerSide.StashInfo>
    {
        public StashPointsCollection(
            ServerSide.UserInfo                    userInfo,
            ServerData.Storage                     storage,
            GlobeView                              globeView,
            Yarx.Subjects.ReactiveList<ServerSide.StashInfo> reactiveCollection
        ) : base(userInfo, storage, globeView, reactiveCollection) { }

        protected override int GetPointId(ServerSide.StashInfo element) => element.GlobePointId;

        protected override bool TryAddPoint(ServerData.GlobePoints storagePoint, ServerSide.StashInfo element, out GlobePoint globePoint)
        {
            // No marker is made for an unreachable point or for a stash that already has a drone
            // sent, and the out value is then null.
            if (!storagePoint.IsReachable(_userInfo) || element.HasSentDrone)
            {
                globePoint = null;
                return false;
            }

            globePoint = _globeView.AddPoint(storagePoint, ServerData.GlobePoints.TypeE.stash);

            return true;
        }
    }
}
