/*
 * Shows a money reward in a popup, or a blueprint reward when the money type is flagged as a
 * blueprint. The icon is the money type's reward sprite, and the count animation starts from the
 * rewarded amount. The user's balance holder for that type supplies the total.
 */
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using Yarx.Subjects;

namespace UI.Screens.Chests
{
    public class MoneyPopupItemShower : PopupItemShower
    {
        private Money.MoneyStruct _money;
        private System.Collections.Generic.Dictionary<int, int> _currentMoney;

        public MoneyPopupItemShower(Money.MoneyStruct money)
        {
            _money = money;
        }

        public override Type ItemType
        {
            get { return Type.Money; }
        }

        public override PopupItemView.PopupItemViewBuilder Show(PopupItemView.PopupItemViewBuilder viewBuilder)
        {
            int moneyType = _money.MoneyType.Code;
            var sprite = Money.GetMoneyRewardSprite(_money.Storage, moneyType);
            UserInfo userInfo = UserInfo.GetUserInfo();
            // The balance holder itself is passed rather than a read value. The same holder goes
            // with the money type to the resource info screen.
            UnityBehavior<int> TotalCount = userInfo.GetMoney(moneyType).Count;

            // Warehouse restriction, rotation and outline setup all get the whole money struct.
            return viewBuilder
                .SetItemState(_money.MoneyType.IsBlueprint ? Type.Blueprint : Type.Money)
                .SetIcon(sprite)
                .SetCurrentCountCalculation(_money.Money)
                .SetTotalMoneyCount(TotalCount)
                .ShowWarehouseRestriction(_money)
                .SetRotationAndOutlineAnimation(_money)
                .SetInformationScreen(ScreenType.ResourceInfoPopup,
                    Utils.WrapToContext(_money.MoneyType, TotalCount));
        }
    }
}
