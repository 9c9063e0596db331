/*
 * Turns reward objects of many kinds into the matching popup shower. CreateItem tests the object
 * against a chain of types and returns the first match. Bonus log entries and bonus items are
 * first converted to item or money data and routed through the same rules. The screen type given
 * at construction changes one choice: on the chest screen, armor, weapons and companions get the
 * full chest-item shower instead of the plain one. Unmatched input gives null.
 */
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using ServerSide.Responces;
using ServerSide.UserInfoComponents;
using static ServerSide.UserInfoComponents.Premium;
using UnityEngine;
using ItemInfo = ServerSide.UserInfoComponents.ItemInfo;

namespace UI.Screens.Chests
{
    public class PopupItemFactory : IPopupItemFactory
    {
        private readonly ScreenType _screenType;

        public PopupItemFactory(ScreenType screenType)
        {
            _screenType = screenType;
        }

        PopupItemShower IPopupItemFactory.CreateExperience()
        {
            return new ExperiencePopupItemShower();
        }

        PopupItemShower IPopupItemFactory.CreatePremium()
        {
            // The premium duration is read from the first bonus of the bank's big premium offer.
            PremiumOffer offer = UserInfo.GetUserInfo().Bank.Premium.BigOffer;
            BankItem bankItem = offer.BankItem.StorageItem;
            var duration = bankItem.Bonus.First().DataAsPremium().Duration;
            return new PremiumPopupItemShower(duration);
        }

        PopupItemShower IPopupItemFactory.CreateStash()
        {
            return new StashPopupItemShower();
        }

        PopupItemShower IPopupItemFactory.CreateItem(object someObject)
        {
            // The checks run in order and the first match wins. A Bonus that is not a guard does
            // not return here; it continues to the Money check and then to null.
            if (someObject is Money.MoneyStruct)
            {
                return CreateMoney(someObject as Money.MoneyStruct);
            }

            if (someObject is Technology)
            {
                return new Bank.TechnologyPopupItemShower(someObject as Technology);
            }

            if (someObject is BonusLogItem)
            {
                return CreateFromBonusLogItem(someObject as BonusLogItem);
            }

            if (someObject is ServerSide.UserInfoComponents.ItemInfo)
            {
                var itemInfo = someObject as ServerSide.UserInfoComponents.ItemInfo;
                return CreateShowerByItemInfo(itemInfo);
            }

            if (someObject is ServerData.Bonus.Premium)
            {
                return new PremiumPopupItemShower(((ServerData.Bonus.Premium) someObject).Duration);
            }


            if (someObject is ServerData.Bonus.BonusItem)
            {
                var bonusItem = someObject as ServerData.Bonus.BonusItem;
                var itemId = bonusItem.Id;
                // Bonus items are wrapped into item info by id and count, so they follow the same
                // item rules.
                return CreateShowerByItemInfo(new ItemInfo(itemId, bonusItem.Count));
            }
            
            if (someObject is ServerData.Bonus)
            {
                var bonus = someObject as ServerData.Bonus;
                if (bonus.DataIsGuard())
                {
                    return CreateGuard(bonus.DataAsGuard());
                }
            }

            if (someObject is Money)
            {
                return CreateMoney((someObject as Money).Data);
            }

            return null;
        }

        private PopupItemShower CreateShowerByItemInfo(ServerSide.UserInfoComponents.ItemInfo itemInfo)
        {
            // Item kinds are tested in priority order: pieces, battle items, helicopter mods,
            // chest-screen gear, and finally the plain item shower.
            if (itemInfo.Item.TypeIsPiece())
            {
                return new PiecePopupItemShower(itemInfo);
            }

            if (itemInfo.Item.IsBattleItem())
            {
                return new ConsumablePopupItemShower(itemInfo);
            }

            if (itemInfo.Item.TypeIsHelicopterMod())
            {
                return new CraftPopupItemShower(itemInfo);
            }
            
            // Only the chest screen gets the recipe-aware shower for armor, weapons and
            // companions; other screens show them as plain items.
            if (_screenType == ScreenType.ChestScreen &&
                (itemInfo.Item.IsArmor() || itemInfo.Item.IsWeapon() || itemInfo.Item.IsCompanion()))
            {
                return new FullItemInChestPopupItemShower(itemInfo);
            }

            return new ItemPopupItemShower(itemInfo);
        }

        private PopupItemShower CreateMoney(Money.MoneyStruct money)
        {
            return new MoneyPopupItemShower(money);
        }

        private PopupItemShower CreateFromBonusLogItem(BonusLogItem reward)
        {
            if (reward.Type == BonusLogItem.TypeE.Item)
            {
                var item = (reward as BonusItemInfo);
                var itemInfo = new ItemInfo(item.Item, item.Count);
                // Goes back through the interface's CreateItem, so the item takes the same rules
                // as any other item info.
                return ((IPopupItemFactory) this).CreateItem(itemInfo);
            }

            if (reward.Type == BonusLogItem.TypeE.Money)
            {
                var money = (reward as BonusMoneyInfo);
                // Rebuilds the money struct from storage, the money code and the value.
                var moneyInfo = new Money.MoneyStruct(Storage.GetStorage(), money.MoneyType.Code, money.Value);
                return CreateMoney(moneyInfo);
            }

            if (reward.Type == BonusLogItem.TypeE.Premium)
            {
                var premium = (reward as BonusPremiumInfo);
                // The premium duration is a number of seconds; for example, 3600 becomes a
                // one-hour span.
                var dutation = new System.TimeSpan(0, 0, premium.Duration);
                return new PremiumPopupItemShower(dutation);
            }

            // Other log entry types are logged as errors and give null.
            Debug.LogError("Not Supported Bonus Item " + reward.Type);
            return null;
        }

        private PopupItemShower CreateGuard(ServerData.Bonus.Guard guardInfo)
        {
            return new GuardPopupItemShower(guardInfo);
        }
    }
}
