/*
 * The air defence upgrade screen. On enable, and while enabled whenever the user's AirDefenceId
 * changes, ShowAirDefence reads the current and next entries. It fills the title, stats, animator
 * state, offer flag, price and required technology, then publishes the current entry on
 * EVENT_AIRDEFENCE_SELECTED, which AirDefenceModelLoader and AirDefenceOutlineController listen
 * to. OnBuyClick sends either an evolution command or a skills upgrade command through the main
 * command stream. _buttonEnabled blocks further clicks until that command's success or error
 * callback runs.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.Common;
using UI.Screens.InfoPopup;
using UI.Screens.SpecialOffers;
using UI.Screens.TechnologiesList;
using UnityEngine;
using UnityEngine.UI;
using Yarx.Extentions;

namespace UI.Screens.Helicopters
{
    [UiScreen(Type = ScreenType.AirDefenceScreen)]
    public class AirDefenceScreen : MonoBehaviour
    {
        /// <summary>
        /// The loader and the outline controller subscribe with this same literal string, so
        /// changing it here would disconnect them.
        /// </summary>
        public const string EVENT_AIRDEFENCE_SELECTED = "AirDefenceScreen.OnSelect";

        private const string ANIMATOR_STATE = "HelicopterState";
        private const string HAS_OFFER_BOOL = "ShowOffer";

        [SerializeField]
        private Text _titleLabel;
        [SerializeField]
        private Text _titleNewLabel;
        [SerializeField]
        private RawImage _rawImage;
        [SerializeField]
        private HelicopterStatRow _defenceStats;
        [SerializeField]
        private SetPhrase _techPhrase;
        [SerializeField]
        private ContainerManager _priceContainer;

        private Animator _animator;
        private UserMoneyObserver _moneyObserver;
        private readonly AirDefenceProvider _airDefenceProvider = new AirDefenceProvider();
        private Technology _requiredTech;

        /// <summary>
        /// False while a buy command is in flight. It is set back to true in every success and
        /// error callback.
        /// </summary>
        private bool _buttonEnabled = true;

        // Unity lifecycle
        private void Awake()
        {
            _animator = GetComponent<Animator>();
            // Subscribed once in Awake but kept only while the screen is enabled.
            ServerSide.UserInfo.GetUserInfo().AirDefenceId.Subscribe(_ => { ShowAirDefence(); })
                .WhileEnabled(this);
        }

        private void OnEnable()
        {
            ScreenModelView.SetCameraTarget(_rawImage, ScreenType.AirDefenceScreen);
            ShowAirDefence();
        }

        private void OnDisable()
        {
            ScreenModelView.UnsetCameraTarget(ScreenType.AirDefenceScreen);
            Utils.DisposeAndSetNull(ref _moneyObserver);
        }

        private void ShowAirDefence()
        {
            var userAirDefence = _airDefenceProvider.GetCurrent();
            // At the top level there is no next entry, so the max entry is used for the stats and
            // the technology check.
            var nextAirDefence = _airDefenceProvider.GetNext() ?? _airDefenceProvider.GetMax();

            _titleLabel.text = userAirDefence.Title;

            StartCoroutine(Utils.DoFrameLater(this, () =>
            {
                UpdateStats(userAirDefence, nextAirDefence);
            }));

            var state = AirDefenceState.Get(_airDefenceProvider);
            _animator.SetInteger(ANIMATOR_STATE, (int)state);

            var airDefenseOffer = OffersUtils.GetAirDefenceOffer();
            var hasOffer = airDefenseOffer != null;
            _animator.SetBool(HAS_OFFER_BOOL, hasOffer);

            // A price is shown only in the four buyable states. For MaxUpgraded and
            // HasNotTechnology the price container keeps whatever it held before.
            switch (state)
            {
                case HelicoptersScreen.State.CanBuyNext:
                case HelicoptersScreen.State.NotEnoughMoney:
                case HelicoptersScreen.State.NotEnoughEvoMoney:
                case HelicoptersScreen.State.EnoughEvoMoney:
                    ShowPrice(AirDefenceState.GetUpdatePrice(_airDefenceProvider));
                    break;
            }

            // ShowTech updates the phrase only when a restriction fails. Otherwise _requiredTech
            // keeps its earlier value.
            ShowTech(nextAirDefence);

            CommandsStreams.Main.OnNext(EVENT_AIRDEFENCE_SELECTED, userAirDefence);
        }

        private void UpdateStats(AirDefense userAirDefence, AirDefense nextAirDefence)
        {
            // When evolution is due, the bar is scaled to the next entry's maximum. Otherwise it
            // previews one step within the current entry.
            if (AirDefenceState.ShouldEvolutionate(userAirDefence))
            {
                if (_titleNewLabel != null) _titleNewLabel.text = nextAirDefence.Title;
                _defenceStats.MaxValue = nextAirDefence.MaxDefense;
                // Before evolution the bar runs up to the next defence's maximum.
                _defenceStats.UpdateView(userAirDefence.CurrentDefense, nextAirDefence.MaxDefense);

                return;
            }

            _defenceStats.MaxValue = userAirDefence.MaxDefense;
            // Example: CurrentDefense 40 with Step 5 previews 45 against the current MaxDefense.
            var nextDefenseValue = userAirDefence.CurrentDefense + userAirDefence.Defense.Data.Step;
            _defenceStats.UpdateView(userAirDefence.CurrentDefense, nextDefenseValue);
        }

        private void ShowTech(AirDefense nextHelicopter)
        {
            var restrictionChecker = new RestrictionChecker(UserInfo.GetUserInfo());
            if (!restrictionChecker.IsSatisfied(nextHelicopter.Restrictions))
            {
                _requiredTech = restrictionChecker.FirstFailedCondition.ConditionAsTechnology.Technology;
                var requiredTechTitle = _requiredTech.Title;
                _techPhrase.UpdatePhrase(requiredTechTitle);
            }
        }

        private void ShowPrice(List<Money> price)
        {
            _priceContainer.Clear();
            // Drops the previous observer so that only one money watcher updates the animator.
            Utils.DisposeAndSetNull(ref _moneyObserver);
            // The callback ignores its flag and recomputes the whole state, because money changes
            // can switch between several states.
            _moneyObserver = new UserMoneyObserver(price,
                isEnoughMoney =>
                {
                    var state = AirDefenceState.Get(_airDefenceProvider);
                    _animator.SetInteger(ANIMATOR_STATE, (int)state);
                });
            _moneyObserver.Update();

            _priceContainer.FillWithItems(price, (money, go) =>
            {
                var resourceItem = go.GetComponent<ResourceItem>();
                resourceItem.Initialize(money.Data.MoneyType.Code, money.Data.Money);
            });
        }

        // Callbacks from editor
        [UsedImplicitly]
        public void OnBuyClick()
        {
            if (!_buttonEnabled) return;

            var state = AirDefenceState.Get(_airDefenceProvider);
            // Clicks do nothing when the entry is fully upgraded or the technology is missing.
            if (state == HelicoptersScreen.State.MaxUpgraded || state == HelicoptersScreen.State.HasNotTechnology) return;

            var userInfo = UserInfo.GetUserInfo();
            // Without enough money the click is ignored and the button stays enabled.
            if (userInfo.CheckEnoughMoney(AirDefenceState.GetUpdatePrice(_airDefenceProvider)))
            {
                _buttonEnabled = false;

                GameCommandBase command;
                // The same check as in UpdateStats picks between evolving to the next entry and
                // upgrading skills within the current one.
                if (AirDefenceState.ShouldEvolutionate(_airDefenceProvider.GetCurrent()))
                {
                    command = new AirDefenceUpgrade
                    {
                        OnSuccess = OnEvolutionate,
                        OnError = error =>
                        {
                            _buttonEnabled = true;
                            Debug.LogError(error);
                        }
                    };
                }
                else
                {
                    command = new AirDefenceSkillsUpgradeCommand
                    {
                        OnSuccess = OnUpgrade,
                        OnError = error =>
                        {
                            _buttonEnabled = true;
                            Debug.LogError(error);
                        }
                    };
                }

                CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", command);
            }
        }

        [UsedImplicitly]
        public void OnHelicopterInfoClick()
        {
            UIManager
                .OpenScreen(ScreenType.AirDefenceStaticInfoPopupScreen);
        }

        /// <summary>
        /// Plays the evolve effect, refreshes the screen, and only then re-enables the button.
        /// </summary>
        private void OnEvolutionate(Dictionary<string, object> data)
        {
            CommandsStreams.Main.OnNext("HelicopterUpgradeFx.OnEvolve");
            ShowAirDefence();
            _buttonEnabled = true;
        }

        private void OnUpgrade(Dictionary<string, object> data)
        {
            CommandsStreams.Main.OnNext("HelicopterUpgradeFx.OnUpgrade");
            ShowAirDefence();
            _buttonEnabled = true;
        }

        /// <summary>
        /// Opens the popup for the technology that ShowTech last found missing.
        /// </summary>
        public void OnGoToTechClick()
        {
            GoToTechPopup.Show(_requiredTech);
        }
    }
}
