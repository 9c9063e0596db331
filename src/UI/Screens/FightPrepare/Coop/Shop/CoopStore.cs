/*
 * Coop store screen built on the base pooled grid. It adds the balance of one money type, the
 * current discount percent and the purchase count toward the next discount tier, and it applies
 * the discount again to every cell after each item update.
 */
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using ServerSide.UserInfoComponents.Store;
using UI.Screens.Common;
using UI.Screens.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using Storage = ServerData.Storage;
using Store = ServerData.Store;

namespace UI.Screens.FightPrepare.Coop.Shop
{
    [UiScreen(Type = ScreenType.CoopStore)]
    public class CoopStore : BaseStoreScreen, IInitWithContext
    {
        [SerializeField] private ResourceItem _targetMoneyCount;
        [SerializeField] private Text _purchasesCount;
        [SerializeField] private Text _discount;
        /// <summary>
        /// Separate from the base class's own subscriptions; OnDisable disposes both.
        /// </summary>
        private CompositeDisposable _subscriptions;
        
        /// <summary>
        /// Subscribes after base.Initialize so that _storeController is set. The user must already
        /// have a money entry with this code, or the subscription fails.
        /// </summary>
        protected override void Initialize(UserInfo userInfo, Storage storage, Store store)
        {
            base.Initialize(userInfo, storage, store);
            var targetMoneyCode = 16.ToString();
            var moneyCount = userInfo.Money.Find(money => money.Code == targetMoneyCode);
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(moneyCount.Count.Subscribe(InitializeTargetMoney));
            _subscriptions.Add(_storeController.BuyCount.Subscribe(UpdateDiscountsInfo));
            UpdateDiscountsInfo(_storeController.BuyCount.CurrentValue);
        }

        private void UpdateDiscountsInfo(int buyCount)
        {
            var discount = _storeController.GetDiscount(StoreController.StoreType.Coop);
            if (_discount != null)
            {
                _discount.text = discount.PercentsToStr();
            }
            
            // Takes the first discount tier in list order whose BuyCount is above buyCount. With
            // tiers at 5 and 10 purchases and buyCount 7, the label reads 7/10; past the last tier
            // only the count is shown.
            var discountsItem = _store.Discounts.FirstOrDefault(d => d.BuyCount > buyCount);
            if (_purchasesCount != null)
            {
                _purchasesCount.text =
                    discountsItem != null ? $"{buyCount}/{discountsItem.BuyCount}" : buyCount.ToString();
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void InitWithContext(object context)
        {
            var userInfo = UserInfo.GetUserInfo();
            var storage = Storage.GetStorage();
            var store = storage.EconomicSettings.CoopStore;
            Initialize(userInfo, storage, store);
        }

        private void InitializeTargetMoney(int count)
        {
            _targetMoneyCount.Initialize(16, count);
        }

        /// <summary>
        /// Pooled cells start at full price, so every used cell gets the current coop discount
        /// again.
        /// </summary>
        protected override void OnItemsUpdated(ReactiveListCommand command, UserStoreItem[] items)
        {
            base.OnItemsUpdated(command, items);

            var discount = _storeController.GetDiscount(StoreController.StoreType.Coop);
            foreach (var storeItem in _storeItemsPool.UsedItems)
            {
                storeItem.UpdatePrice(discount);
            }
        }
    }
}
