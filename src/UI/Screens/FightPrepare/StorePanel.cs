/*
 * Sells a battle consumable for PvP money with quantity discounts. UpdateView picks the store item
 * for a consumable type, sets IsActive when the item exists and is not infinite, and starts at the
 * largest discount tier. Increment and decrement move between tiers, and UpdatePrice computes the
 * discounted total. OnBuy checks funds, sends a buy command to the server stream and publishes
 * EVENT_BOUGHT_ITEM on success. Initialize must run before UpdateView, because IsActive is created
 * there.
 */
using Assets.Scripts.Common;
using Yarx.Subjects;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.FightPrepare
{
    public class StorePanel : MonoBehaviour
    {
        public const string EVENT_BOUGHT_ITEM = "storePanel.boughtItem";

        [SerializeField] private Text _priceLabel;
        [SerializeField] private Text _countLabel;
        [SerializeField] private Text _oldPriceLabel;
        [SerializeField] private Image _icon;

        private int _onePiecePrice;
        private int _count = 1;
        private int _finalPrice;

        private Item _item;

        public UnityBehavior<bool> IsActive { get; private set; }

        public void Initialize()
        {
            IsActive = new UnityBehavior<bool>(false);
        }

        public void UpdateView(ConsumableType type)
        {
            _item = GetItem(type);
            IsActive.OnNext(_item != null && !_item.Infinite);
            if (IsActive.CurrentValue)
            {
                // The starting count is the largest BuyDiscount key; for example, keys 1, 5 and 10
                // start at 10.
                _count = _item.BuyDiscount.Max(discount => discount.Key);
                var priceData = _item.BuyPrice.Find(item => item.Data.MoneyType.Code == (int)MoneyType.PvpMoney);
                // An item without a PvpMoney price gets a unit price of 0.
                _onePiecePrice = priceData != null ? priceData.Data.Money : 0;

                _icon.sprite = _item.LoadSprite();

                UpdatePrice();
            }
        }

        private Item GetItem(ConsumableType type)
        {
            var storage = Storage.GetStorage();
            var userInfo = UserInfo.GetUserInfo();
            var dic = storage.Items;
            int index = -1;
            // Only battle items from the store slot list are considered. A launcher takes the
            // first match, while other types take the producible match with the highest class
            // Order.
            var storeSlotItems = storage.EconomicSettings.StoreSlotItems.FindAll(i => dic[i].TypeIsBattle());
            if (type == ConsumableType.Launcher)
            {
                index = storeSlotItems.Find(i => IsConsumable(type, dic[i].TypeAsBattle()));
            }
            else
            {
                var items = storeSlotItems.FindAll(i => IsConsumable(type, dic[i].TypeAsBattle()) && dic[i].IsProducible(userInfo));
                index = items.FindMax(indx => dic[indx].TypeAsBattle().Class.Order);
            }

            // When the chosen index is not an item key, null is returned and the panel becomes
            // inactive.
            return dic.ContainsKey(index) ? dic[index] : null;
        }

        private bool IsConsumable(ConsumableType type, Item.ItemBattle item)
        {
            if (type == ConsumableType.Launcher && item.PropertiesIsGrenadeLauncher())
            {
                return true;
            }

            if (type == ConsumableType.FirstAidKit && item.PropertiesIsFirstAidKit())
            {
                return true;
            }

            if (type == ConsumableType.Grenade && item.PropertiesIsGrenade())
            {
                return true;
            }

            if (type == ConsumableType.Stasis && item.PropertiesIsStasis())
            {
                return true;
            }

            return false;
        }

        public void OnBuy()
        {
            // Funds are checked against the total from the last UpdatePrice; without enough money
            // nothing is sent.
            var price = new UserInfo.MoneyCount(false, ((int) MoneyType.PvpMoney).ToString(), _finalPrice);
            if (UserInfo.GetUserInfo().CheckEnoughMoney(price))
            {
                var command =
                    new ItemBuyCommand(_item.Id, _count)
                    {
                        OnSuccess = OnBoughtItem,
                        OnError = OnBuyItemError
                    };

                CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
            }
        }

        private void OnBoughtItem(object data)
        {
            CommandsStreams.Main.OnNext(EVENT_BOUGHT_ITEM, _item);
        }

        private void OnBuyItemError(string message)
        {
            // The not-enough-money error is expected and is not logged; every other error is
            // logged.
            if (message != "ERROR_ITEM_BUY_NOT_ENOUGH_MONEY")
            {
                Debug.LogError(message);
            }
        }

        public void OnIncrement()
        {
            // Increment jumps to the next larger discount key or else adds one. With keys listed
            // as 1, 5, 10, a count of 5 becomes 10 and a count of 10 becomes 11.
            var nextCountKey = _item.BuyDiscount.Keys.ToList().FirstOrDefault(count => count > _count);
            _count = _item.BuyDiscount.ContainsKey(nextCountKey) ? nextCountKey : _count + 1;
            UpdatePrice();
        }

        public void OnDecrement()
        {
            var list = _item.BuyDiscount.Keys.ToList();
            var nextCountKey = list.LastOrDefault(count => count < _count);
            var maxKeyIndex = list.Max();
            // Decrement moves to the previous key unless that key is the largest, otherwise it
            // subtracts one, and it never goes below 1. With keys 1, 5, 10: 10 becomes 5, 12
            // becomes 11 and 1 stays 1.
            _count = _item.BuyDiscount.ContainsKey(nextCountKey) && nextCountKey != maxKeyIndex ? nextCountKey : _count - 1;
            _count = Mathf.Max(1, _count);
            UpdatePrice();
        }

        public void UpdatePrice()
        {
            _countLabel.text = _count.ToString();

            // The discount percent comes from the largest key not above the count. With 20% at key
            // 10, 12 pieces at 50 give 600 old and ceil(600 × 0.8) = 480 final.
            var priceValueKey = _item.BuyDiscount.Keys.ToList().LastOrDefault(count => count <= _count);
            var discount = _item.BuyDiscount.ContainsKey(priceValueKey) ? _item.BuyDiscount[priceValueKey] : 0;

            var oldPrice = _count * _onePiecePrice;
            
            _oldPriceLabel.gameObject.SetActive(discount > 0);
            _oldPriceLabel.text = oldPrice.ToString();
            _finalPrice = Mathf.CeilToInt(oldPrice * (1 - discount / 100f));
            _priceLabel.text = _finalPrice.ToString();
        }
    }
}
