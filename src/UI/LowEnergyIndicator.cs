/*
 * Shows itself only while the user's energy is at or below the storage's low-energy threshold.
 */
namespace UI
{
    using Assets.Scripts.Common;

    using ServerData;

    using ServerSide;
    using ServerSide.Time;

    using UnityEngine;

    using Yarx;
    using Yarx.Subjects;

    public class LowEnergyIndicator : MonoBehaviour
    {
        private CompositeDisposable _subscriptions;

        /* Unity API */
        private void Awake()
        {
            UserInfo userInfo = UserInfo.GetUserInfo();
            UserInfo.MoneyCount energy = userInfo.GetMoney(CurrencyType.Energy);

            // The subscription is made in Awake and released in OnDestroy rather than on enable
            // and disable. The handler deactivates this same object and must still see later
            // energy changes.
            this._subscriptions = new CompositeDisposable
            {
                energy.Count.Subscribe(this.OnEnergyChanged)
            };
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref this._subscriptions);
        }

        private void OnEnergyChanged(int energy)
        {
            Storage storage = Storage.GetStorage();
            // Example: with a low level of 5, energy 5 shows the indicator and energy 6 hides it.
            this.gameObject.SetActive(energy <= storage.EnergySettings.EnergyLowLevel);
        }
    }
}
