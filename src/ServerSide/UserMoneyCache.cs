/*
 * Keeps a snapshot of the user's money counts, taken when battle content loads or a terror assault
 * starts, so later reads see the amounts from that moment. Each snapshot replaces the previous
 * one, and Dispose ends both subscriptions.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Yarx;
using Yarx.Subjects;

namespace ServerSide
{
    public class UserMoneyCache : IDisposable
    {
        private CompositeDisposable _subscriptions;
        private Dictionary<string, int> _cachedMoneys = new Dictionary<string, int>();

        public UserMoneyCache()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("BattleManager.ContentLoaded", CacheMoney),
                CommandsStreams.Main.Subscribe("TerrorAssaultScreen.OnAssaultStart", CacheMoney)
            };
        }

        public int GetMoney(string moneyCode)
        {
            // Reads from the last snapshot; before the first event, the cache is empty.
            return _cachedMoneys.GetValueAlways(moneyCode);
        }

        private void CacheMoney()
        {
            var userInfo = UserInfo.GetUserInfo();
            _cachedMoneys = GetMoneyCountCopy(userInfo);
        }

        private static Dictionary<string, int> GetMoneyCountCopy(UserInfo userInfo)
        {
            var result = new Dictionary<string, int>();
            foreach (var moneyCount in userInfo.Money)
            {
                // Copies each count's current value, so later changes in UserInfo do not reach the
                // snapshot.
                result[moneyCount.Code] = moneyCount.Count.CurrentValue;
            }
            return result;
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
