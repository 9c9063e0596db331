/*
 * Looks up air defence entries in storage, reading storage and user info fresh on each call. The
 * current entry is the one keyed by the user's AirDefenceId, falling back to the lowest-level
 * entry. The next entry is the one that follows it by Level, and the max entry is the one with the
 * highest Level.
 */
using Assets.Scripts.Common;
using ServerData;
using ServerSide;

namespace UI.Screens.Helicopters
{
    public class AirDefenceProvider
    {
        public AirDefense GetCurrent()
        {
            var storage = Storage.GetStorage();
            var userInfo = UserInfo.GetUserInfo();
            var airDefId = userInfo.AirDefenceId.CurrentValue;

            // If the user's id has no entry in storage, the lowest-level entry is treated as the
            // current one.
            var current = storage.AirDefenses.ContainsKey(airDefId)
                ? storage.AirDefenses[airDefId]
                : storage.AirDefenses.Values.GetMinBy(airDef => airDef.Level);

            return current;
        }

        public AirDefense GetNext()
        {
            var storage = Storage.GetStorage();
            var current = GetCurrent();

            // AirDefenceScreen treats a null result here as having no further level and falls back
            // to GetMax.
            var next = storage.AirDefenses.Values
                .GetNextBy(current, airDefense => airDefense.Level);

            return next;
        }

        public AirDefense GetMax()
        {
            var storage = Storage.GetStorage();
            var max = storage.AirDefenses.Values.GetMaxBy(airDefence => airDefence.Level);

            return max;
        }
    }
}
