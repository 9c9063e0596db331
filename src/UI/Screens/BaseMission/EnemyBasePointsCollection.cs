/*
 * Turns enemy base entries into globe markers. Each entry is keyed by its globe point id. An
 * enemy-base marker is placed only when the stored point is reachable for the current user.
 */
using Yarx.Subjects;
using ServerData;
using ServerSide;

namespace UI.Screens.BaseMission
{
    public sealed class EnemyBasePointsCollection : GlobePointsCollection<EnemyBaseInfo>
    {
        public EnemyBasePointsCollection(UserInfo userInfo, Storage storage, GlobeView globeView, ReactiveList<EnemyBaseInfo> reactiveCollection)
            : base(userInfo, storage, globeView, reactiveCollection) { }

        protected override int GetPointId(EnemyBaseInfo element)
        {
            return element.GlobePointId;
        }

        protected override bool TryAddPoint(GlobePoints storagePoint, EnemyBaseInfo element, out GlobePoint globePoint)
        {
            // An unreachable point returns false with a null marker, so no view object is created
            // for it.
            if (!storagePoint.IsReachable(_userInfo))
            {
                globePoint = null;
                return false;
            }

            globePoint = _globeView.AddPoint(storagePoint, GlobePoints.TypeE.enemyBase);
            return true;
        }
    }
}
