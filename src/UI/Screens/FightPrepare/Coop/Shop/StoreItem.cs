/*
 * One store slot cell. Initialize binds it to a UserStoreItem, filling in the count, price and
 * icon and subscribing to IsBought to drive the animator. The owning screen may then call
 * UpdatePrice with a percent discount and MarkAsLocked with a population requirement. Buy uses
 * both: it shows a population popup for a locked cell, checks the discounted price against the
 * balance, warns when bought money would fill the warehouse, and finally sends StoreBuyCommand
 * with the store id and slot id. Static helpers build a price list and send a purchase without a
 * cell.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using Common;
using Common.LegacyAnimator;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents.Store;
using Tools;
using UI.Screens.Common;
using UI.Screens.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using Mathf = UnityEngine.Mathf;
using Storage = ServerData.Storage;

namespace UI.Screens.FightPrepare.Coop.Shop
{
    public class StoreItem : MonoBehaviour
    {
        /// <summary>
        /// The entry this cell shows. Initialize sets it, and the screens read it for sorting,
        /// locking and removal by slot id.
        /// </summary>
        public UserStoreItem UserStoreItem { get; private set; }
        
        [SerializeField] private Text _count;
        [SerializeField] private Text _lockedCount;
        [SerializeField] private ResourceItem _resourceItem;
        [SerializeField] private Image _icon;
        private CompositeDisposable _subscriptions;
        private int _storeId;
        /// <summary>
        /// Price multiplier, 1 for full price; Buy charges the same rounded value that the price
        /// label shows.
        /// </summary>
        private float _priceWithDiscount = 1;
        private UserInfo _userInfo;
        private Animator _animator;
        private bool _isLocked;
        private int _needPopulation;

        /// <summary>
        /// The IsBought subscription ends here, and a re-enabled cell only tracks it again after
        /// Initialize.
        /// </summary>
        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void Initialize(int storeId, UserStoreItem userStoreItem)
        {
            _userInfo = UserInfo.GetUserInfo();
            // Pool cells are reused, so the previous discount is reset before binding.
            _priceWithDiscount = 1f;
            
            _animator = GetComponent<Animator>();
            _storeId = storeId;
            UserStoreItem = userStoreItem;
            var storeItem = userStoreItem.Items;
            _count.text = storeItem.Count.ToString();
            // Only for money items in the citadel store does the shown count come from
            // GetBuyCountWithMultiplier instead of the raw Count.
            if (storeItem.GetMoney() != null && storeId == Storage.GetStorage().CitadelSettings.Store.Id)
            {
                var priceType = UserStoreItem.Items.PriceType.Code;
                var saleMoney = storeItem.GetMoney().Code;
                var count = _userInfo.GetBuyCountWithMultiplier(priceType, saleMoney, storeItem.Count);
                _count.text = count.ToString();
            }

            _resourceItem.Initialize(storeItem.PriceType.Code, storeItem.Price);
            // The count label is hidden whenever the entry has any bonus.
            _count.enabled = storeItem.Bonus.Count == 0;
            _icon.sprite = GetSprite(storeItem);
            // Initialize can run again on a reused cell, so the previous subscription is dropped
            // first.
            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new CompositeDisposable
            {
                userStoreItem.IsBought.Subscribe(UpdateAnimator)
            };
        }

        /// <summary>
        /// An item takes precedence over money, and money over a technology; with none of them the
        /// sprite is null.
        /// </summary>
        private Sprite GetSprite(StoreItems storeItem)
        {
            if (storeItem.GetItem() != null)
            {
                return storeItem.GetItem().LoadSprite();
            } 
            if (storeItem.GetMoney() != null)
            {
                return storeItem.GetMoney().LoadBigIconSprite();
            }
            if (storeItem.GetTechnology() != null)
            {
                return AtlasManager.Load(storeItem.GetTechnology().Picture);
            }

            return null;
        }

        public void UpdatePrice(int discount)
        {
            // For example, a discount of 10 gives 0.9, so a price of 25 shows ceil(22.5) = 23; a
            // discount of 0 leaves the price unchanged.
            _priceWithDiscount = 1 - discount / 100f;
            var price = Mathf.CeilToInt(UserStoreItem.Items.Price * _priceWithDiscount);
            _resourceItem.Initialize(UserStoreItem.Items.PriceType.Code, price);
        }

        /// <summary>
        /// Stored for Buy, which checks the lock, and for the low-population popup, which shows the
        /// needed value.
        /// </summary>
        public void MarkAsLocked(bool isLocked, int needPopulation)
        {
            _needPopulation = needPopulation;
            _isLocked = isLocked;
            _animator.SetBool("isLocked", isLocked);
            _lockedCount.text = needPopulation.ToString();
        }

        /// <summary>
        /// Opens the matching info screen with the amount the player owns, or 0 when they own none.
        /// </summary>
        public void ShowInfo()
        {
            var item = UserStoreItem.Items.GetItem();

            if (item != null)
            {
                var byItem = _userInfo.Items.Find(someItem => someItem.Item.Id == item.Id);
                var itemCount = 0;
                if (byItem != null)
                {
                    itemCount = byItem.Count.CurrentValue;
                }
                UIManager.OpenScreen(item.GetInfoScreenType(), 
                    Utils.WrapToContext(UserStoreItem.Items.Item, itemCount),
                    isPreview: false);
                return;
            }

            var money = UserStoreItem.Items.GetMoney();
            if (money != null)
            {
                var byMoney = _userInfo.Money.Find(someMoney => someMoney.Code == money.Code.ToString());
                var moneyCount = 0;
                if (byMoney != null)
                {
                    moneyCount = byMoney.Count.CurrentValue;
                }
                UIManager.OpenScreen(ScreenType.ResourceInfoPopup,
                    Utils.WrapToContext(money, moneyCount),
                    isPreview: false);
            }

            var technology = UserStoreItem.Items.GetTechnology();
            if (technology != null)
            {
                UIManager.OpenInformationPopup(technology);
            }
        }

        private void UpdateAnimator(bool isBought)
        {
            _animator.SetBool("isBought", isBought);
        }
        
        /// <summary>
        /// Header and body come from storage phrases; the body is formatted with the population set
        /// by MarkAsLocked.
        /// </summary>
        public void ShowPopulationNotification()
        {
            var storage = Storage.GetStorage();
            OkWindowPopup.Content content = new OkWindowPopup.Content
            {
                Header = storage.GetPhrase("CitadelInfo_LowPopulationTitle"),
                Body = storage.GetPhrase("CitadelInfo_LowPopulationText").F(_needPopulation)
            };
            UIManager.OpenScreen(ScreenType.OkWindowPopup,
                Utils.WrapToContext(content),
                isPreview: false);
        }
        
        /// <summary>
        /// A locked cell only explains the population requirement. The balance check uses the same
        /// discounted, rounded price, and money rewards go through the warehouse check, which may
        /// hold the purchase for a confirmation popup.
        /// </summary>
        public void Buy()
        {
            if (_isLocked)
            {
                ShowPopulationNotification();
                return;
            }
            
            var money = Mathf.CeilToInt(UserStoreItem.Items.Price * _priceWithDiscount);
            var moneyCounts = new List<UserInfo.MoneyCount>
            {
                new UserInfo.MoneyCount(false, UserStoreItem.Items.PriceType.Code.ToString(), money)
            };
            if (!_userInfo.CheckEnoughMoney(moneyCounts))
            {
                return;
            }
            
            // Only money rewards are checked against warehouse capacity.
            var needCheckWarehouseCapacity = UserStoreItem.Items.GetMoney() != null;
            if (needCheckWarehouseCapacity)
            {
                var countToAdd = UserStoreItem.Items.Count;
                var saleMoneyCode = UserStoreItem.Items.GetMoney().Code;
                ShowWarningIfNeedAboutWarehouseCapacity(countToAdd, saleMoneyCode, SendBuyCommand);
            }
            else
            {
                SendBuyCommand();
            }
        }

        /// <summary>
        /// The server command carries only the store and slot ids. On success a technology reward
        /// opens its popup; errors are only logged.
        /// </summary>
        private void SendBuyCommand()
        {
            CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", BaseScene.SoundManager.ActionE.StorePurchase);
            StoreBuyCommand command = new StoreBuyCommand(_storeId, UserStoreItem.SlotId)
            {
                OnSuccess = OnBuySuccess,
                OnError = Debug.LogError
            };
            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", (GameCommandBase) command);
        }

        /// <summary>
        /// The price is Items.Price times count, with no discount applied.
        /// </summary>
        public static List<UserInfo.MoneyCount> GetPrice(UserStoreItem storeItem, int count)
        {
            return new List<UserInfo.MoneyCount>
            {
                new UserInfo.MoneyCount(false, storeItem.Items.PriceType.Code.ToString(), storeItem.Items.Price * count)
            };
        }

        /// <summary>
        /// The callback runs on the server's answer, success or error.
        /// </summary>
        public static void SendBuyCommand(int storeId, UserStoreItem storeItem, System.Action onResponse)
        {
            StoreBuyCommand command = new StoreBuyCommand(storeId, storeItem.SlotId)
            {
                OnSuccess = data => onResponse(),
                OnError = error =>
                {
                    Debug.LogError(error);
                    onResponse();
                }
            };
            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", (GameCommandBase) command);
        }

        private void OnBuySuccess(Dictionary<string, object> data)
        {
            var building = UserStoreItem.Items.GetTechnology();
            if (building != null)
            {
                UIManager.OpenScreen(ScreenType.NewTechnologyPopup,
                    Utils.WrapToContext(building),
                    isPreview: false);
            }
        }

        /// <summary>
        /// Resources the warehouse does not list have no limit and go ahead at once. Otherwise the
        /// purchase goes ahead only if the new total stays below capacity. For example, with
        /// capacity 100, balance 95 and 5 bought, the total is 100, which is not below capacity, so
        /// the popup asks first; Yes continues and No does nothing.
        /// </summary>
        private void ShowWarningIfNeedAboutWarehouseCapacity(int countToAdd, int code, UnityAction continueBuyCallback)
        {
            var userInfo = UserInfo.GetUserInfo();
            var warehouseController = userInfo.Buildings.WarehouseController;
            var warehouse = warehouseController.CurrentBuilding.CurrentValue.MetaAsStorage();

            var storageResource = warehouse.Resources
                .FirstOrDefault(res => res.MoneyType.Code == code);
            if (storageResource == null)
            {
                continueBuyCallback.Invoke();
                return;
            }

            // The user must have a money entry with this code, or First throws.
            var userMoneyByCode = userInfo.Money
                .First(money => money.Code == code.ToString())
                .Count.CurrentValue;

            if (userMoneyByCode + countToAdd < storageResource.Capacity)
            {
                continueBuyCallback.Invoke();
            }
            else
            {
                var phrases = AdminInfo.WarehouseLimitPhrases["CoopShopBuy"];
                var args =
                    new PopupArgs(continueBuyCallback.Invoke,
                        () => { },
                        phrases["title"],
                        phrases["content"])
                    {
                        ButtonYesPhrase = phrases["yes"],
                        ButtonNoPhrase = phrases["no"]
                    };
                UIManager.OpenScreen(ScreenType.PopupScreen, 
                    args,
                    false);
            }
        }
    }
}
