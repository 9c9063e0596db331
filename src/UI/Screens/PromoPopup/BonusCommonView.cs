/*
 * Fills one reward row from a bonus log entry. A money bonus shows the currency icon, the granted
 * amount and the player's current balance, and turns the row red when balance plus bonus would
 * exceed a warehouse capacity. Any other entry is shown as an item, with its sprite, granted count
 * and owned count. Publishing the show-next event asks the rewards screen for the following row.
 */
using System.Linq;
using JetBrains.Annotations;
using ServerData;
using static ServerData.Building.Warehouse;
using ServerSide.Responces;
using UnityEngine.UI;
using UnityEngine;
using ServerSide;

namespace UI.Screens.PromoPopup
{
    public class BonusCommonView : BonusLogView
    {
        [SerializeField]
        private Image _image;

        [SerializeField]
        private Text _count;

        [SerializeField]
        private Text _currentCountText;

        [SerializeField]
        private Animator _animator;

        public override void Initialize(BonusLogItem bonusLog)
        {
            base.Initialize(bonusLog);

            var moneyBonusInfo = bonusLog as BonusMoneyInfo;
            if (moneyBonusInfo != null)
            {
                _image.sprite = moneyBonusInfo.MoneyType.LoadBigIconSprite();
                int count = moneyBonusInfo.UnconstrainedValue;
                _count.text = count.ToString();

                var userInfo = UserInfo.GetUserInfo();
                // First throws if the player has no money entry of this type.
                int moneyCount = userInfo.Money.First(m => m.MoneyType == moneyBonusInfo.MoneyType).Count.CurrentValue;
                if (_currentCountText != null)
                {
                    _currentCountText.text = moneyCount.ToString();
                }

                var warehouseResource = userInfo.GetWarehouseResource(moneyBonusInfo.MoneyType.Code.ToString());
                // Red only when a warehouse entry exists and is exceeded. For example, capacity
                // 1000, balance 900 and bonus 200 give 1100 > 1000, so the row is red.
                bool isRed = warehouseResource != null && warehouseResource.Capacity < (count + moneyCount);

                _animator.SetBool("isRed", isRed);
            }
            else
            {
                // Every entry that is not a money bonus takes this path.
                var bonusInfo = bonusLog as BonusItemInfo;
                _image.sprite = bonusInfo.Item.LoadSprite();
                _count.text = bonusInfo.Count.ToString();

                if (_currentCountText != null)
                {
                    var itemInfo = UserInfo.GetUserInfo().Items.FirstOrDefault(item => item.Item.Id == bonusInfo.Item.Id);
                    // Shows "0" when the player owns none of the item.
                    _currentCountText.text = (itemInfo != null) ? itemInfo.Count.ToString() : "0";
                }
            }
        }

        /// <summary>
        /// Invoked by name from outside code. It publishes the event PromoRewardsScreen listens to
        /// in order to add the next row.
        /// </summary>
        [UsedImplicitly]
        private void OnShowNext()
        {
            CommandsStreams.Main.OnNext(EVENT_SHOW_NEXT);
        }
    }
}
