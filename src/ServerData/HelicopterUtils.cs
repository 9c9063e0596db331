/*
 * Reads the current user's helicopter from the shared Storage, along with its neighbours when
 * helicopters are ordered by Level. GetUserHelicopter resolves UserInfo's HelicopterId against
 * Storage.Helicopters, and the other methods build on it or on the same collection. Each call
 * fetches Storage and UserInfo again rather than caching them.
 */
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using Assets.Scripts.ServerData;

namespace ServerData
{
    public static class HelicopterUtils
    {
        public static int GetHelicopterModifiedDistance()
        {
            // The null-conditional call followed by ?? makes a missing helicopter give 0 instead
            // of throwing; the capacity accessor below works the same way.
            return GetUserHelicopter()?.GetModifiedDistance() ?? 0;
        }

        public static int GetHelicopterModifiedCapacity()
        {
            return GetUserHelicopter()?.GetModifiedCapacity() ?? 0;
        }

        public static Helicopter GetUserHelicopter()
        {
            var userInfo = UserInfo.GetUserInfo();
            var storage = Storage.GetStorage();
            var id = userInfo.HelicopterId.CurrentValue;
            // Returns null instead of throwing when the stored id has no entry in
            // Storage.Helicopters.
            return storage.Helicopters.ContainsKey(id) ? storage.Helicopters[id] : null;
        }

        [CanBeNull]
        public static Helicopter GetNextHelicopter()
        {
            var storage = Storage.GetStorage();
            var helicopters = storage.Helicopters.Values;
            var currentHelicopter = GetUserHelicopter();
            // When the user has no helicopter, the lowest-Level one counts as the next. Otherwise
            // GetNextBy is given the current helicopter and Level as the ordering key.
            return currentHelicopter == null ? helicopters.GetMinBy(h => h.Level) : helicopters.GetNextBy(currentHelicopter, helicopter => helicopter.Level);
        }

        [CanBeNull]
        public static Helicopter GetPrevHelicopter(Helicopter currentHelicopter)
        {
            var storage = Storage.GetStorage();
            var helicopters = storage.Helicopters.Values;
            // A null current helicopter short-circuits to null before the collection is searched.
            return currentHelicopter == null ? null : helicopters.GetPrevBy(currentHelicopter, helicopter => helicopter.Level);
        }

        public static Helicopter GetMaxHelicopter()
        {
            var storage = Storage.GetStorage();
            var helicopters = storage.Helicopters.Values;
            return helicopters.GetMaxBy(h => h.Level);
        }
	}
}
