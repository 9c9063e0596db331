/*
 * While enabled, listens on the offer weapon load command and hands each received item to the
 * screen model weapon loader. Settings are applied by letting the settings object configure this
 * controller. The subscription is created on enable and released on disable.
 */
using Assets.Scripts.Common;
using UnityEngine;
using ServerData;
using Yarx;

namespace UI
{
    public class OfferBaseWeaponModelController : BaseWeaponModelController
    {
        #region Event

        public const string EVENT_LOAD_WEAPON = "OfferWeaponModelController.loadWeapon";

        #endregion

        private CompositeDisposable _subscriptions;

        [SerializeField]
        private GamePlay.ScreenModelWeaponLoader _weaponLoader;

        #region Unity API

        private void OnEnable()
        {
            // Releases any leftover subscription before creating a new one, so at most one handler
            // is registered.
            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<Item>(EVENT_LOAD_WEAPON,
                    _weaponLoader.Initialize)
            };
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        #endregion

        public override void ForceApplySettings(WeaponScreenModelViewSettings settings)
        {
            settings.ApplyTo(this);
        }
    }
}
