/*
 * Pairs a unit id with an observable level and looks up the unit's base definition in storage each
 * time BaseUnit is read.
 */
using ServerData;
using Yarx.Subjects;

namespace ServerSide
{
    public class UnitInfo
    {
        private readonly Storage _storage;
        public UnitInfo(int unitId, int level)
        {
            _storage = Storage.GetStorage();
            Level = new UnityBehavior<int>(level);
            UnitId = unitId;
        }

        public UnityBehavior<int> Level { get; private set; }
        public int UnitId { get; private set; }
        public BaseUnits BaseUnit { get { return _storage.BaseUnits[UnitId]; } }
    }
}
