/*
 * Shows a fight's energy cost and whether the player can pay it. Init picks the energy entry from
 * the cost list and subscribes to the player's energy balance. It then picks a state: Premium for
 * premium users, Default or Free for non-PvP fights, or, for PvP, a state driven by the free-PvP
 * timer that also rewrites the required energy. Every change of cost, state or balance rewrites
 * the NoEnergy and EnergyState animator parameters. Subscriptions last until Dispose is called.
 */
using System;
using System.Collections.Generic;

using Assets.Scripts.Common;

using Common;

using ServerData;
using ServerSide;

using UnityEngine;
using UnityEngine.UI;

using Yarx;

using Math = System.Math;

namespace UI.Screens.FightPrepare {
    [RequireComponent(typeof(Animator))]
    public class FightPrepareEnergyIndicator : MonoBehaviour {
        [SerializeField]
        private Text _countLabel;
        [SerializeField]
        private Text _freeEnergyTimeoutText;

        private CompositeDisposable _subscriptions;
        private Animator _animator;
        private int _requiredEnergy;
        private int _currentEnergy;
        private IndicatorStates _indicatorState;

        /// <summary>
        /// The values 0, 2, 3 and 4 (1 is unused) are passed to the animator through SetEnum.
        /// </summary>
        private enum IndicatorStates {
            Default = 0,
            Free    = 2,
            NotFree = 3,
            Premium = 4,
        }

        /// <summary>
        /// The setter skips equal values, so the label and animator are written only on a real
        /// change. Because the field starts at 0, a cost of 0 leaves the label unwritten.
        /// </summary>
        private int RequiredEnergy {
            get { return _requiredEnergy; }
            set {
                if(_requiredEnergy == value) {
                    return;
                }

                _requiredEnergy = value;
                _countLabel.text = _requiredEnergy.ToString();
                UpdateAnimator();
            }
        }

        private IndicatorStates IndicatorState {
            get { return _indicatorState; }
            set {
                if(_indicatorState == value) {
                     return;
                }

                _indicatorState = value;
                UpdateAnimator();
            }
        }

        /// <summary>
        /// Example: balance 5 with cost 8 is not enough unless the state is Free; balance 8 is
        /// enough.
        /// </summary>
        public bool IsEnoughEnergy { get { return IndicatorState == IndicatorStates.Free || !(_currentEnergy < RequiredEnergy); } }

        private Animator Animator {
            get {
                if (_animator == null) {
                    _animator = GetComponent<Animator>();
                }

                return _animator;
            }
        }

        private void OnEnable() {
            UpdateAnimator();
        }

        public void Init(List<Money> fightCost, bool isPvP = false) {
            var userInfo = UserInfo.GetUserInfo();
            // A cost list with no energy entry yields a requirement of 0.
            var money = fightCost.Find(moneyIterator => moneyIterator.Data.MoneyType.Code == CurrencyType.Energy);
            RequiredEnergy = money != null ? money.Data.Money : 0;
            _subscriptions = new CompositeDisposable {
                userInfo.GetMoney(CurrencyType.Energy).Count.Subscribe(OnEnergyCountChanged)
            };
            // Premium returns before any timer subscription, whatever the cost.
            if (userInfo.HasPremium()) {
                IndicatorState = IndicatorStates.Premium;
                return;            
            }

            if (!isPvP) {
                IndicatorState = RequiredEnergy > 0 ? IndicatorStates.Default : IndicatorStates.Free;
                return;
            }

            _subscriptions.Add(userInfo.FreePvPTimer.Subscribe(OnTimerChanged));
        }

        /// <summary>
        /// A positive remaining time gives NotFree, shown as m:ss using only the Minutes component,
        /// so 90 s shows as 1:30. The cost becomes ceil(seconds × rate); for example, 90.2 s at
        /// rate 0.5 gives ceil(45.1) = 46. Zero or negative time gives Free and keeps the last
        /// cost.
        /// </summary>
        private void OnTimerChanged(TimeSpan timeLeft) {
            var isFreeEnergy = timeLeft > TimeSpan.Zero;
            IndicatorState = isFreeEnergy ? IndicatorStates.NotFree : IndicatorStates.Free; 
            if (isFreeEnergy) {
                _freeEnergyTimeoutText.text = string.Format("{0}:{1:00}", timeLeft.Minutes, timeLeft.Seconds);
                RequiredEnergy = (int)Math.Ceiling(timeLeft.TotalSeconds * Storage.GetStorage().PvpSettings.EnergyCurrency);
            }
        }

        public void Dispose() {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnEnergyCountChanged(int userEnergy) {
            _currentEnergy = userEnergy;
            UpdateAnimator();
        }

        /// <summary>
        /// Both parameters are written together, so any single change resynchronises the whole
        /// animator view.
        /// </summary>
        private void UpdateAnimator() {
            Animator.SetBool("NoEnergy", !IsEnoughEnergy);
            Animator.SetEnum("EnergyState", _indicatorState);
        }
    }
}
