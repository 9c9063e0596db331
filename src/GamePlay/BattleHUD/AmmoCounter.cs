/*
 * Fills a progress image for one weapon slot, Index. Ammo changes set the fill to the
 * ammo-to-capacity ratio, and a reload counts _timer down in Update so the fill climbs towards
 * one. Weapon-change events track the selected slot, and every handler returns early when it is
 * not this slot. Subscriptions last from Awake to OnDestroy, so they stay active while the object
 * is disabled.
 */
using Assets.Scripts.Common;
using UnityEngine;
using UnityEngine.UI;

namespace GamePlay.BattleHUD
{
    public class AmmoCounter : MonoBehaviour
    {
        [SerializeField] private Image _progressBar;
        private Yarx.CompositeDisposable _subscriptions;
        private float _timer;
        private float _reloadtime;
        private bool _isReloading;
        /// <summary>
        /// Starts at 0, so slot 0 counts as selected until the first weapon-change event.
        /// </summary>
        private int _currentIndex;
        public int Index { get; set; }

        private void Awake()
        {
            _subscriptions = new Yarx.CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Network.AmmoCountData>("Connector.ammoCountChanged",
                OnAmmoCountChanged));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Network.ReloadData>("Connector.startReload",
                OnStartReload));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Network.ReloadedData>("Connector.stopReload",
                OnStopReload));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Network.WeaponChangeData>("Connector.weaponChange",
                OnChangeWeapon));
            if (_progressBar == null)
            {
                _progressBar = GetComponent<Image>();
            }
        }

        private void OnStopReload(Network.ReloadedData data)
        {
            if (_currentIndex != Index)
                return;
            _timer = 0;
            _isReloading = false;
        }

        private void OnChangeWeapon(Network.WeaponChangeData data)
        {
            _currentIndex = data.WeaponIndex;
            if (_currentIndex != Index)
                return;
            // Switching to this slot clears the flag but leaves _timer, so a running countdown
            // continues in Update.
            _isReloading = false;
        }

        private void OnStartReload(Network.ReloadData data)
        {
            if (_currentIndex != Index)
                return;
            _isReloading = true;
            // Both values use the same units as GameTime.DeltaTime, which Update subtracts.
            _timer = data.ReloadTime;
            _reloadtime = _timer;
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnAmmoCountChanged(Network.AmmoCountData data)
        {
            if (_currentIndex != Index)
                return;

            // For example, 12 of 30 rounds gives 0.4; a capacity of zero gives a non-finite float.
            var value = (float) data.Ammo/data.Capacity;
            UpdateAnimator(value);
        }

        private void Update()
        {
            if (_currentIndex != Index)
                return;
            // Runs only during a countdown; after reaching zero the fill stays until the next ammo
            // change.
            if (_timer <= 0)
                return;

            _timer -= ServerSide.Time.GameTime.DeltaTime;
            if (_timer < 0)
            {
                _timer = 0f;
            }

            // значение заполнения индикатора
            var fillAmount = 1 - _timer/_reloadtime;

            // The fill runs from 0 to 1 over the reload, for example 0.5 left of 2 gives 1 - 0.25
            // = 0.75.
            UpdateAnimator(fillAmount);
        }

        private void UpdateAnimator(float value)
        {
            if (_progressBar != null)
            {
                _progressBar.fillAmount = value;
            }
        }
    }
}
