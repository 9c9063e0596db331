/*
 * Tracks whether the user can afford every item of a price and reports the answer through a
 * callback. Each item gets a PriceWatcher that follows the user's balance in that currency and
 * caches whether that item is covered. When any watcher's answer flips, Update combines all
 * watchers and calls back. Nothing is reported at construction, so a caller wanting an initial
 * answer calls Update. Two extra constructors turn Money and MoneyCount lists into code-and-count
 * PriceItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using Yarx;

namespace UI.Screens.TechnologiesList
{
    public class UserMoneyObserver : IDisposable
    {
        public class PriceItem
        {
            public readonly string Code;
            public readonly int Count;

            public PriceItem(string code, int count)
            {
                Code = code;
                Count = count;
            }
        }

        private class PriceWatcher : IDisposable
        {
            public IDisposable Subscription;
            public bool IsEnoughtMoney;

            public void Dispose()
            {
                Utils.DisposeAndSetNull(ref Subscription);
            }
        }

        private readonly List<PriceWatcher> _watchers = new List<PriceWatcher>();
        private CompositeDisposable _subscriptions;

        private readonly Action<bool> _callback;

        public UserMoneyObserver(List<PriceItem> price, Action<bool> callback)
        {
            _callback = callback;

            _subscriptions = new CompositeDisposable();
            UserInfo userInfo = UserInfo.GetUserInfo();

            foreach (PriceItem item in price)
            {
                // Matched by currency code; duplicate codes in the price each get their own
                // watcher.
                UserInfo.MoneyCount money = userInfo.Money.Find(count => count.Code == item.Code);

                var watcher = new PriceWatcher();
                // Seeded before subscribing, so a first emission that gives the same answer does
                // not trigger the callback.
                watcher.IsEnoughtMoney = userInfo.IsEnoughMoney(item);
                watcher.Subscription = money.Count.Subscribe(value =>
                {
                    // The emitted value is ignored, and the answer is asked of userInfo again.
                    bool isEnought = userInfo.IsEnoughMoney(item);
                    bool hasDiff = watcher.IsEnoughtMoney != isEnought;
                    watcher.IsEnoughtMoney = isEnought;
                    if (hasDiff)
                    {
                        // The callback runs only when this item's answer changes, not on every
                        // balance change.
                        Update();
                    }
                });
                _watchers.Add(watcher);
            }
        }

        public UserMoneyObserver(List<Money> price, Action<bool> callback)
            : this(price.Select(money => new PriceItem(money.Data.MoneyType.Code.ToString(), money.Data.Money)).ToList(),
            callback)
        {
        }

        public UserMoneyObserver(List<UserInfo.MoneyCount> price, Action<bool> callback)
            : this(
                price.Select(money => new PriceItem(money.Code, money.Count.CurrentValue)).ToList(),
                callback)
        {
        }

        public void Update()
        {
            // An empty price passes All, so the callback gets true.
            var allEnought = _watchers.All(priceWatcher => priceWatcher.IsEnoughtMoney);
            _callback(allEnought);
        }

        public void Dispose()
        {
            _watchers.ForEach(watcher => watcher.Dispose());
            _watchers.Clear();
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
