/*
 * Shows a PvP daily reward: the added amount with a plus sign, the user's current total of that
 * currency, and the currency's big icon.
 */
using ServerData;
using ServerSide;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Campaign
{
    public class PvpDailyRewardView : MonoBehaviour
    {
        [SerializeField]
        private Image[] _icons;
        [SerializeField]
        private Text _addedCount;
        [SerializeField]
        private Text _totalCount;

        public void Initialize(MoneyType moneyType, int addedCount)
        {
            _addedCount.text = "+" + addedCount;
            var userInfo = UserInfo.GetUserInfo();
            var money = userInfo.GetMoney(moneyType.Code);
            // The total is read once here and does not follow later changes to the money.
            _totalCount.text = money.Count.CurrentValue.ToString();
            foreach (var icon in _icons)
            {
                // The same big icon is loaded again for each image in the array.
                icon.sprite = moneyType.LoadBigIconSprite();
            }
        }
    }
}
