/*
 * Shows the user's energy as "current/cap" and drives an Animator state from it. A buy button
 * tries to buy energy. Awake caches the energy, cap and stimulant streams once. OnEnable
 * subscribes all three to the same full refresh, and OnDisable disposes them.
 */
using System;
using System.Text;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.PlayerProfile
{
    [RequireComponent(typeof(Animator))]
    public class PlayerProfileEnergyInfo : MonoBehaviour
    {
        [SerializeField]
        private Text _energyAmountLabel;
        [SerializeField]
        private Text _incForStimulantsLabel;

        private CompositeDisposable _subscriptions;

        private Animator _animator;
        private int _timeToRegen;
        private RegenerativeMoneyCount _userEnergy;
        private UnityBehavior<int> _energyCap;
        private UnityBehavior<int> _userStimulantsCount;

        private enum AnimatorState
        {
            Available= 0,
            NotEnoughResources = 1,
            Max = 2
        }

        private void Awake()
        {
            _animator = GetComponent<Animator>();

            var userInfo = UserInfo.GetUserInfo();
            _userEnergy = userInfo.Energy;

            // The cap is the user's "ENERGY_MAX" skill value.
            _energyCap = userInfo.GetSkill("ENERGY_MAX");
            _userStimulantsCount = userInfo.GetMoney(18).Count;
        }

        private void OnEnable()
        {
            // Any of the three changes redraws the whole view.
            _subscriptions = new CompositeDisposable
            {
                _userEnergy.Count.Subscribe(energy => UpdateValues()),
                _energyCap.Subscribe(cap => UpdateValues()),
                _userStimulantsCount.Subscribe(stimulants => UpdateValues())
            };


            var storage = Storage.GetStorage();
            var priceInfo = storage.EnergySettings.GetPriceInfo(3, 18);
            // The bonus label is optional. It shows the Money amount from the storage price info.
            if (_incForStimulantsLabel != null)
                _incForStimulantsLabel.text = $"+{priceInfo.Money}";
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void UpdateValues()
        {
            // For example, energy 7 with cap 10 gives "7/10".
            _energyAmountLabel.text = new StringBuilder().Append(_userEnergy.Count.CurrentValue).Append("/").Append(_energyCap.CurrentValue).ToString();

            AnimatorState state;
            // Below the cap the state is Available. At or above it, for example 10/10, the state
            // is Max.
            if (_userEnergy.Count.CurrentValue < _energyCap.CurrentValue)
                state = AnimatorState.Available;
            else
                state = AnimatorState.Max;
            
            _animator.SetInteger("ResourceState", (int) state);
        }

        [JetBrains.Annotations.UsedImplicitly]
        public void OnBuyClick()
        {
            // On success the "Upgrade" trigger plays. Otherwise the restore-energy popup opens.
            var isEnough = UserInfo.GetUserInfo().TryBuyEnergy(18);

            if (isEnough)
            {
                _animator.SetTrigger("Upgrade");
            }
            else
            {
                UIManager.OpenScreen(ScreenType.RestoreEnergyPopup);
            }
        }
    }
}
