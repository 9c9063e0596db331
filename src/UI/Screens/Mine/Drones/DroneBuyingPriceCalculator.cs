/*
 * Computes the Bux price of the next drone from the number already owned, as a plain count or
 * wrapped as a MoneyCount.
 */
using ServerSide;
using UnityEngine;
using static ServerSide.AdminInfo;

namespace UI.Screens.Mine.Drones
{
    public class DroneBuyingPriceCalculator
    {
        public static int GetBuyingPrice(UserInfo userInfo, ServerData.Storage storage)
        {
            // The next drone's level is one more than the owned count. Example: 2 drones owned
            // gives level 3, priced at DronesBuyPrices[3].
            var firstAvailableId = userInfo.Drones.DroneInfos.Count;
            var droneLevel = firstAvailableId + 1;
            var buyingPrice = storage.MinesSettings.DronesBuyPrices[droneLevel];
            return buyingPrice;
        }

        public static UserInfo.MoneyCount GetBuyingPriceAsMoneyCount(UserInfo userInfo, ServerData.Storage storage)
        {
            var buyingPrice = GetBuyingPrice(userInfo, storage);
            // Wraps the same Bux price as a MoneyCount so callers can pass it to CheckEnoughMoney.
            return new UserInfo.MoneyCount(false, ((int)MoneyCodes.Bux).ToString(), buyingPrice);
        }
    }
}
