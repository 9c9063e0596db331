/*
 * Shows the Bux price of a drone when the selected slot is buyable or not yet affordable. Its
 * button action sends a purchase for the selected slot only if that slot is unowned and the user
 * has enough money.
 */
using JetBrains.Annotations;
using ServerSide;
using UI.Screens.Common;
using UI.Screens.Mine.Drones;
using UnityEngine;
using static ServerSide.AdminInfo;

namespace UI.Screens.Mine.Drones
{
    public class BuyDroneComponent : DroneScreenComponentBase
    {
        [SerializeField] private ResourceItem _resourceCountIndicator;

        protected override void OnSelectedDroneStateChanged(DroneState state)
        {
            if (state == DroneState.AvailableToBuy || state == DroneState.NotAvailableToBuy)
            {
                if (!_droneController.IsDroneBought(_selectedDroneId))
                {
                    // The price depends on how many drones the user owns, not on which slot is
                    // selected.
                    var buyingPrice = DroneBuyingPriceCalculator.GetBuyingPrice(_userInfo, _storage);
                    _resourceCountIndicator.Initialize((int)MoneyCodes.Bux, buyingPrice, false);
                }
            }
        }

        [UsedImplicitly]
        public void BuyDrone()
        {
            var buyingPrice = DroneBuyingPriceCalculator.GetBuyingPriceAsMoneyCount(_userInfo, _storage);
            // Money is checked on the client before the upgrade command is sent; an owned slot or
            // a short balance does nothing.
            if (!_droneController.IsDroneBought(_selectedDroneId) && UserInfo.GetUserInfo().CheckEnoughMoney(buyingPrice))
            {
                _droneController.BuyDrone(_selectedDroneId);
            }
        }
    }
}
