/*
 * Maps the user's air defence progress and money to a HelicoptersScreen.State and an upgrade
 * price. An entry is due for evolution once the user's AirDefenceLevel minus one reaches its
 * UpgradeCnt. In that case the price is the next entry's Price and the state is HasNotTechnology,
 * NotEnoughEvoMoney, EnoughEvoMoney or MaxUpgraded. Otherwise the price is the current entry's
 * UpgradePrice and the state is CanBuyNext or NotEnoughMoney.
 */
using System.Collections.Generic;
using ServerData;
using ServerSide;
using UnityEngine;

namespace UI.Screens.Helicopters
{
    public static class AirDefenceState
    {
        public static HelicoptersScreen.State Get(AirDefenceProvider defenceProvider)
        {
            var userInfo = UserInfo.GetUserInfo();
            var updatePriceMoneyCountList = GetUpdateMoneyCount(defenceProvider);
            var isEnoughMoney = userInfo.HasEnoughMoney(updatePriceMoneyCountList);
            var nextAirDefence = defenceProvider.GetNext();

            // Technology is checked before money, so a locked next entry shows HasNotTechnology
            // even when the user can afford it.
            if (ShouldEvolutionate(defenceProvider.GetCurrent()))
            {
                if (nextAirDefence != null && !IsRestrictionsSatisfied(nextAirDefence))
                {
                    return HelicoptersScreen.State.HasNotTechnology;
                }

                if (!isEnoughMoney)
                {
                    return HelicoptersScreen.State.NotEnoughEvoMoney;
                }

                // With no next entry, the state is MaxUpgraded once the money check above has
                // passed.
                return nextAirDefence != null
                    ? HelicoptersScreen.State.EnoughEvoMoney
                    : HelicoptersScreen.State.MaxUpgraded;
            }


            return userInfo.HasEnoughMoney(updatePriceMoneyCountList)
                ? HelicoptersScreen.State.CanBuyNext
                : HelicoptersScreen.State.NotEnoughMoney;
        }

        private static bool CanEvolutionate(AirDefenceProvider defenceProvider)
        {
            var userInfo = UserInfo.GetUserInfo();
            var currentAirDef = defenceProvider.GetCurrent();

            if (currentAirDef == null || !ShouldEvolutionate(currentAirDef)) return false;

            var nextAirDef = defenceProvider.GetNext();
            if (nextAirDef == null || !IsRestrictionsSatisfied(nextAirDef)) return false;

            var evoPrice = UserInfo.MoneyCount.CreateFromServerMoneyCounts(nextAirDef.Price);
            return userInfo.HasEnoughMoney(evoPrice);
        }

        private static bool IsRestrictionsSatisfied(AirDefense helicopter)
        {
            var restrictionChecker = new RestrictionChecker(UserInfo.GetUserInfo());
            return restrictionChecker.IsSatisfied(helicopter.Restrictions);
        }

        public static bool ShouldEvolutionate(AirDefense airDefense)
        {
            var userInfo = UserInfo.GetUserInfo();
            var userHelicopterParametr = userInfo.AirDefenceLevel;

            // Example: with UpgradeCnt 3, a level of 4 gives 3 >= 3, which is true, while a level
            // of 3 gives false. A null entry is always false.
            return airDefense != null && userHelicopterParametr.CurrentValue - 1 >= airDefense.UpgradeCnt;
        }

        public static List<Money> GetUpdatePrice(AirDefenceProvider defenceProvider)
        {
            var currentAirDef = defenceProvider.GetCurrent();

            if (ShouldEvolutionate(currentAirDef))
            {
                var nextAirDef = defenceProvider.GetNext();
                // With no next entry to evolve into, the price is an empty list.
                return nextAirDef != null ? nextAirDef.Price : new List<Money>();
            }

            return currentAirDef != null ? currentAirDef.UpgradePrice : new List<Money>();
        }

        /// <summary>
        /// Converts the server price list into the MoneyCount form that HasEnoughMoney takes.
        /// </summary>
        private static List<UserInfo.MoneyCount> GetUpdateMoneyCount(AirDefenceProvider defenceProvider)
        {
            return UserInfo.MoneyCount.CreateFromServerMoneyCounts(GetUpdatePrice(defenceProvider));
        }
    }
}
