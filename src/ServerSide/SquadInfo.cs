/*
 * Holds one squad's unit id, squad id and observable level, and turns them into a FlatUnitInfo
 * using the unit's base data from the shared storage.
 */
using ServerData;
using UI.Polygon.Platz;
using Yarx.Subjects;

namespace ServerSide
{
    public class SquadInfo
    {
        private readonly Storage _storage;

        public SquadInfo(int unitId, int squadId, int level)
        {
            _storage = ServerData.Storage.GetStorage();
            Level = new UnityBehavior<int>(level);
            UnitId = unitId;
            SquadId = squadId;
        }

        public UnityBehavior<int> Level { get; private set; }
        public int UnitId  { get; private set; }
        public int SquadId { get; private set; }

        public BaseUnits BaseUnit => _storage.BaseUnits[UnitId];

        public FlatUnitInfo ToFlatUnitInfo()
        {
            // Uses the Level value current at call time and takes the count from the base unit's
            // SquadUnitCnt.
            return new FlatUnitInfo(BaseUnit, Level.CurrentValue, BaseUnit.SquadUnitCnt);
        }
    }
}
