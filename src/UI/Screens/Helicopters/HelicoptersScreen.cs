/*
 * Helicopter upgrade screen that compares the current helicopter with the next one, or with the
 * top one when there is no next. It drives its animator from a purchase state and an offer flag.
 * GetState chooses between max upgraded, missing science progress, not enough money and can buy,
 * and the price observer reruns it on money changes. The buy button sends an upgrade command on
 * the main stream. On success, after _showingFxTime seconds, the new-helicopter popup opens with
 * ShowHelicopter in its context.
 */
using System;
using JetBrains.Annotations;
using Network;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.SpecialOffers;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.Helicopters
{
    [RequireComponent(typeof(Animator))]
    [UiScreen(Type = ScreenType.Helicopters)]
    public class HelicoptersScreen : HelicopterScreenBase
    {
        private const string ANIMATOR_STATE = "HelicopterState";
        private const string HAS_OFFER_BOOL = "ShowOffer";

        [SerializeField] private ContainerManager _priceContainer;
        [SerializeField] private Text _requiredScienceProgress;
        
        private CompositeDisposable _subscriptions;
        private Animator _animator;
        private TechnologiesList.UserMoneyObserver _moneyObserver;
        
        private Animator Animator => _animator ?? (_animator = GetComponent<Animator>());

        protected override void OnEnable()
        {
            base.OnEnable();
            ShowHelicopter();
        }

        protected void OnDisable()
        {
            // Undoes the camera target set in the base OnEnable.
            CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventResetCameraTarget");

            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _moneyObserver);
        }

        public void ShowHelicopter()
        {
            Helicopter currentStateHelicopter = HelicopterUtils.GetUserHelicopter();
            Helicopter toUpgradeHelicopter = HelicopterUtils.GetNextHelicopter() ?? HelicopterUtils.GetMaxHelicopter();
            // The current helicopter is both the drawn model and the left side of the comparison.
            // The target is the right side and sets each stat bar's maximum.
            ShowHelicopter(currentStateHelicopter, currentStateHelicopter, toUpgradeHelicopter);
            _requiredScienceProgress.text = toUpgradeHelicopter.ScientificProgressLevel.ToString();

            State state = GetState();
            Animator.SetInteger(ANIMATOR_STATE, (int) state);
            
            // With no current helicopter, the offer lookup uses level 0.
            var offer = OffersUtils.GetHelicopterOffer(currentStateHelicopter?.Level ?? 0);
            bool hasOffer = offer != null;
            
            Animator.SetBool(HAS_OFFER_BOOL, hasOffer);
            
            // The price is shown only when buying is possible or blocked just by money. Otherwise
            // the previous price items and observer stay as they were.
            if ((state == State.CanBuyNext) || (state == State.NotEnoughMoney))
            {
                ShowPrice(toUpgradeHelicopter);
            }
        }

        private void ShowPrice(Helicopter helicopter)
        {
            // clear
            _priceContainer.Clear();
            // The old observer is disposed before a new one is made, so only the latest price is
            // watched.
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _moneyObserver);
            
            // fill
            _moneyObserver = new TechnologiesList.UserMoneyObserver(helicopter.Price, (bool isEnoughMoney) =>
            {
                State state = GetState();
                Animator.SetInteger(ANIMATOR_STATE, (int) state);
            });
            _moneyObserver.Update();
            _priceContainer.FillWithItems(
                helicopter.Price,
                (money, go) =>
                {
                    UI.Screens.Common.ResourceItem resourceItem = go.GetComponent<UI.Screens.Common.ResourceItem>();
                    // Special IsMonetaryMode
                    resourceItem.Initialize(money.Data.MoneyType.Code, money.Data.Money, true);
                }
            );
        }

        private State GetState()
        {
            Helicopter currentHelicopter = HelicopterUtils.GetUserHelicopter();
            Helicopter maxHelicopter = HelicopterUtils.GetMaxHelicopter();

            // Compared by reference, so this relies on both helpers returning the same storage
            // object for the top helicopter.
            if (ReferenceEquals(maxHelicopter, currentHelicopter))
            {
                return State.MaxUpgraded;
            }

            Helicopter nextHelicopter = HelicopterUtils.GetNextHelicopter();
            System.Collections.Generic.List<UserInfo.MoneyCount> price = UserInfo.MoneyCount.CreateFromServerMoneyCounts(nextHelicopter.Price);
            
            UserInfo userInfo = UserInfo.GetUserInfo();
            int scienceProgress = userInfo.ScientificLevel.CurrentValue;
            // Science progress is checked before money, so a user short of both gets
            // NotEnoughScienceProgress.
            if (scienceProgress < nextHelicopter.ScientificProgressLevel)
            {
                return State.NotEnoughScienceProgress;
            }

            return userInfo.HasEnoughMoney(price) ? State.CanBuyNext : State.NotEnoughMoney;
        }

        private void OnSuccessfulUpgrade(Helicopter helicopter)
        {
            CommandsStreams.Main.OnNext("HelicopterUpgradeFx.OnUpgrade");

            // Packs the upgraded helicopter and a ShowHelicopter callback into the popup's
            // context.
            object helicopterContext = Assets.Scripts.Common.Utils.WrapToContext(helicopter, new[] {true}, new Action(ShowHelicopter));

            Action openState = () =>
            {
                CommandsStreams.Main.OnNext("HelicopterUpgradeFx.ShowUpgradeAnimation");
                UIManager.OpenScreen(ScreenType.NewHelicopterPopup, helicopterContext);
            };

            // The delay is started on this component with _showingFxTime seconds, 1.2 by default.
            Assets.Scripts.Common.Utils.StartDelayedCoroutine(this, _showingFxTime, openState);
        }

        [UsedImplicitly]
        public void OnBuyClick()
        {
            UserInfo userInfo = UserInfo.GetUserInfo();
            State state = GetState();

            // Paying cannot change these two states, so the click is ignored.
            if ((state == State.MaxUpgraded) || (state == State.NotEnoughScienceProgress))
            {
                return;
            }

            Helicopter nextHelicopter = HelicopterUtils.GetNextHelicopter();
            if (nextHelicopter == null)
            {
                return;
            }
            
            var monies = UserInfo.MoneyCount.CreateFromServerMoneyCounts(nextHelicopter.Price);
            // A NotEnoughMoney state still reaches this check, which decides whether the command
            // is sent.
            if (userInfo.CheckEnoughMoney(monies))
            {
                // The success callback uses nextHelicopter as it was captured at click time.
                HelicopterUpgrade cmd = new HelicopterUpgrade
                {
                    OnSuccess = ((data) => { OnSuccessfulUpgrade(nextHelicopter); }),
                    OnError = ((error) => Debug.LogError(error))
                };
                CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", cmd);
            }
        }

        /// <summary>
        /// Cast to int for the animator parameter, so member order sets the values: CanBuyNext 0,
        /// NotEnoughMoney 1, NotEnoughScienceProgress 2, MaxUpgraded 3. GetState returns only these
        /// four.
        /// </summary>
        public enum State
        {
            CanBuyNext,
            NotEnoughMoney,
            NotEnoughScienceProgress,
            MaxUpgraded,
            HasNotTechnology,
            NotEnoughEvoMoney,
            EnoughEvoMoney
        }
    }
}
