/*
 * Keeps the fight prepare screen's main and show-enemies Animators in step with a set of reactive
 * states, and owns the game mode animator controller. A state change only marks the animators
 * dirty and updates the close button callback. Changes to slot, coop, pvp, base defence or back
 * button state also ask for an enemies animator rebind. The actual Animator writes happen in
 * TryUpdateAnimator, which the owner must call for changes to appear. Countdown and pvp info
 * events write the main Animator directly. The three panel states are created here; the rest come
 * from the caller.
 */
using System;
using Assets.Scripts.Common;
using Network;
using ServerSide.UserInfoComponents;
using ServerSide;
using UI.Screens.FightPrepare.Coop;
using UI.Screens.FightPrepare.Pvp;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.FightPrepare
{
    public class FightPrepareAnimatorController : IDisposable
    {
        /// <summary>
        /// A sender passes a callback and gets it invoked at once with true when any of the three
        /// panels is shown.
        /// </summary>
        public const string EVENT_GET_CONTROLLER_STATE = "FightPrepareAnimatorController.EventGetControllerState";
        
        /// <summary>
        /// The lock flag matters only in pvp, where it changes the CoopState integer for
        /// SearchGroup and Countdown at the next applied update.
        /// </summary>
        public const string EVENT_LOCK_BUTTONS = "FightPrepareAnimatorController.EventLockButtons";

        private const string SHOW_SELECTION_ANIMATOR_BOOL = "ShowWeapons";
        private const string SHOW_ENEMIES_ANIMATOR_BOOL = "ShowEnemies";
        private const string SHOW_ENEMIES_ACTIVE_ANIMATOR_BOOL = "isActive";
        private const string SHOW_CONSUMABLES_ANIMATOR_BOOL = "ShowConsumables";
        private const string SHOW_STORE_PANEL_ANIMATOR_BOOL = "isStorePanelActive";
        private const string COOP_STATE_ANIMATOR_INT = "CoopState";

        private const string BUTTONS_STATE_ANIMATOR_INT = "ButtonsState";
        private const string BACK_TO_ASSAULT_BUTTON_STATE = "ShowBackButton";

        private CompositeDisposable _subscriptions;
        private readonly FighPrepareGameModeAnimatorController _gameModeAnimatorController;
        private readonly Animator _showEnemiesAnimator;
        private readonly Animator _mainAnimator;
        /// <summary>
        /// Dirty flags consumed by TryUpdateAnimator; the rebind flag is ORed in, so a rebind
        /// request survives later changes that don't ask for one.
        /// </summary>
        private bool _isNeedUpdate;
        private bool _isNeedRebind;
        private bool _lockButtons;

        public FightPrepareAnimatorController(Animator mainAnimator,
                                              Animator showEnemiesAnimator,
                                              Animator gameModeAnimator,
                                              UnityBehavior<bool> isStorePanelActive,
                                              UnityBehavior<FightPrepareScreen.FightPrepareSlotState> slotState,
                                              UnityBehavior<CoopToggle.State> coopToogleState,
                                              UnityBehavior<CoopController.CoopState> coopState,
                                              UnityBehavior<PvpController.PvpState> pvpState,
                                              UnityBehavior<bool> baseDefenceState,
                                              UnityBehavior<bool> backToAssaultButtonState)
        {
            _showEnemiesAnimator = showEnemiesAnimator;
            EnemiesShown = new UnityBehavior<bool>(false);
            ConsumablesShown = new UnityBehavior<bool>(false);
            SelectionsShown = new UnityBehavior<bool>(false);
            PvpState = pvpState;
            IsBuyPanelActive = isStorePanelActive;
            CoopState = coopState;
            SlotState = slotState;
            BaseDefenceState = baseDefenceState;
            BackToAssaultButtonState = backToAssaultButtonState;
            _mainAnimator = mainAnimator;
            _gameModeAnimatorController = new FighPrepareGameModeAnimatorController(gameModeAnimator, slotState,
                coopState, coopToogleState);
            // ConsumablesShown and SelectionsShown pass their bool on as the rebind argument, so
            // opening one of those panels requests a rebind and closing it doesn't.
            _subscriptions = new CompositeDisposable
            {
                IsBuyPanelActive.Subscribe(value => UpdateAnimator()),
                EnemiesShown.Subscribe(value => UpdateAnimator()),
                ConsumablesShown.Subscribe(UpdateAnimator),
                SelectionsShown.Subscribe(UpdateAnimator),
                PvpState.Subscribe(state => UpdateAnimator(true)),
                CoopState.Subscribe(state => UpdateAnimator(true)),
                SlotState.Subscribe(state => UpdateAnimator(true)),
                BaseDefenceState.Subscribe(state => UpdateAnimator(true)),
                BackToAssaultButtonState.Subscribe(state => UpdateAnimator(true)),
                CommandsStreams.Main
                    .Subscribe<Action<bool>>(EVENT_GET_CONTROLLER_STATE, OnEventGetControllerState),
                CommandsStreams.Main.Subscribe<bool>(EVENT_LOCK_BUTTONS, OnEventLockButtons),
                CommandsStreams.Main.Subscribe(Server.EVENT_START_COUNTDOWN, OnStartCountdown),
                CommandsStreams.Main.Subscribe(Server.EVENT_END_COUNTDOWN, OnEndCountdown),
                CommandsStreams.Main.Subscribe("PvpInfo.EventPvpInfoUpdated", OnPvpInfoUpdated),
            };
        }
        
        public UnityBehavior<bool> EnemiesShown { get; private set; }
        public UnityBehavior<bool> ConsumablesShown { get; private set; }
        public UnityBehavior<bool> IsBuyPanelActive { get; private set; }
        public UnityBehavior<bool> SelectionsShown { get; private set; }
        public UnityBehavior<FightPrepareScreen.FightPrepareSlotState> SlotState { get; private set; }
        public UnityBehavior<PvpController.PvpState> PvpState { get; private set; }
        public UnityBehavior<CoopController.CoopState> CoopState { get; private set; }
        public UnityBehavior<bool> BaseDefenceState { get; private set; }
        public UnityBehavior<bool> BackToAssaultButtonState { get; private set; }

        private void OnEndCountdown()
        {
            // Countdown events skip the dirty flags and set the bool at once.
            _mainAnimator.SetBool("isSeondsOn",false);
        }

        private void OnStartCountdown()
        {
            _mainAnimator.SetBool("isSeondsOn",true);
        }
        
        private void OnEventLockButtons(bool value)
        {
            // Doesn't mark the animators dirty, so the new lock shows only after some other change
            // triggers an update.
            _lockButtons = value;
        }

        private void OnEventGetControllerState(Action<bool> callback)
        {
            callback(InSelectionMode());
        }

        private bool InSelectionMode()
        {
            return EnemiesShown.CurrentValue || ConsumablesShown.CurrentValue || SelectionsShown.CurrentValue;
        }


        /// <summary>
        /// Besides marking the state dirty, each change asks for an interface map refresh and
        /// points the close button at HideInternalViews while a panel is open, clearing it
        /// otherwise.
        /// </summary>
        private void UpdateAnimator(bool rebind = false)
        {
            _isNeedUpdate = true;
            _isNeedRebind |= rebind;
            CommandsStreams.Main.OnNext("StoryController.EventRefreshInterfaceMap");
            if (InSelectionMode())
            {
                CommandsStreams.Main.OnNext<Action>("CloseButton.SetCloseCallback", HideInternalViews);
            }
            else
            {
                CommandsStreams.Main.OnNext<Action>("CloseButton.SetCloseCallback", null);
            }
        }

        /// <summary>
        /// Closes one panel per call in priority order: selections, then consumables, then enemies.
        /// It does this by sending events, not by changing states. With selections and enemies both
        /// shown, only the selection close event goes out.
        /// </summary>
        public void HideInternalViews()
        {
            if (SelectionsShown.CurrentValue)
            {
                CommandsStreams.Main.OnNext("FightPrepareScreen.eventSelectionClose");
            }
            else if (ConsumablesShown.CurrentValue)
            {
                CommandsStreams.Main.OnNext("FightPrepareScreen.eventConsumableDeactivate");
            }
            else if (EnemiesShown.CurrentValue)
            {
                CommandsStreams.Main.OnNext("FightPrepareScreen.EventHideEnemies");
            }
        }

        private void OnPvpSearchCancelled()
        {
            UpdateAnimator();
            TryUpdateAnimator();
        }

        public void OnEnable()
        {
            // Marks everything dirty so the next update rewrites the parameters that OnDisable's
            // Rebind reset.
            _isNeedUpdate = true;
        }

        public void OnDisable()
        {
            // Only the main and game mode Animators are reset here; the enemies animator is
            // rebound only when a rebind has been requested.
            _mainAnimator.Rebind();
            _gameModeAnimatorController.OnDisable();
        }

        public void TryUpdateAnimator()
        {
            if (_isNeedUpdate)
            {
                if (_isNeedRebind)
                {
                    // Rebinding comes before the writes, so the new parameters land on the freshly
                    // reset Animator.
                    _showEnemiesAnimator.Rebind();
                }
                var isBaseDefence = BaseDefenceState.CurrentValue;

                var isInPvp = SlotState.CurrentValue == FightPrepareScreen.FightPrepareSlotState.Pvp;
                var isInCoop = CoopState.CurrentValue == CoopController.CoopState.Search ||
                               CoopState.CurrentValue == CoopController.CoopState.Waiting;
                // The enemies panel is marked active only outside coop search or waiting, the pvp
                // slot and base defence.
                var isHaveActiveScreen = isInCoop || isInPvp || isBaseDefence;

                _showEnemiesAnimator.SetBool(SHOW_ENEMIES_ACTIVE_ANIMATOR_BOOL, !isHaveActiveScreen);
                _showEnemiesAnimator.SetBool(SHOW_ENEMIES_ANIMATOR_BOOL, EnemiesShown.CurrentValue);

                // Evaluating with zero time applies the new parameters at once instead of on the
                // Animator's next frame.
                _showEnemiesAnimator.Update(0f);

                _mainAnimator.SetBool(SHOW_STORE_PANEL_ANIMATOR_BOOL, IsBuyPanelActive.CurrentValue);
                _mainAnimator.SetBool(SHOW_CONSUMABLES_ANIMATOR_BOOL, ConsumablesShown.CurrentValue);
                _mainAnimator.SetBool(SHOW_SELECTION_ANIMATOR_BOOL, SelectionsShown.CurrentValue);
                _mainAnimator.SetBool(BACK_TO_ASSAULT_BUTTON_STATE, BackToAssaultButtonState.CurrentValue);

                int coopState;
                if (isInPvp)
                {
                    // In pvp, SearchGroup maps to 4 when locked and 5 otherwise, Prepare to 5, and
                    // Countdown to 6 when locked and 5 otherwise. Any other PvpState has no entry,
                    // and the lookup throws KeyNotFoundException.
                    var pvpStateMap = new System.Collections.Generic.Dictionary<PvpController.PvpState, int>
                    {
                        {
                            PvpController.PvpState.SearchGroup,
                            _lockButtons ? 4 : 5
                        },
                        {PvpController.PvpState.Prepare, 5},
                        {
                            PvpController.PvpState.Countdown,
                            _lockButtons ? 6 : 5
                        }
                    };
                    coopState = pvpStateMap[PvpState.CurrentValue];
                }
                else
                {
                    // Outside pvp, the integer is the coop enum's underlying value.
                    coopState = (int) CoopState.CurrentValue;
                }

                var searching = PvpState.CurrentValue == PvpController.PvpState.SearchGroup ||
                                CoopState.CurrentValue == CoopController.CoopState.Search;
                var wait = ConsumablesShown.CurrentValue || CoopState.CurrentValue == CoopController.CoopState.Waiting;
                var isPvpStart = ServerSide.UserInfo.GetUserInfo().PvpInformation.State.CurrentValue ==
                                 PvpInfo.StateType.Start;

                _mainAnimator.SetInteger(COOP_STATE_ANIMATOR_INT, coopState);
                // Waiting, meaning open consumables or coop Waiting, or a started pvp gives 0.
                // Otherwise searching gives 2, and anything else gives 1. Example: coop Search
                // with no consumables and pvp not started gives 2.
                _mainAnimator.SetInteger(BUTTONS_STATE_ANIMATOR_INT, wait || isPvpStart ? 0 : searching ? 2 : 1);
                _gameModeAnimatorController.Update();
                // The flags are cleared only after every write, including the game mode update.
                _isNeedUpdate = false;
                _isNeedRebind = false;
            }
        }
        
        private void OnPvpInfoUpdated()
        {
            // Any state other than Start leaves the value as it is, so ButtonsState recovers only
            // at the next applied update.
            if (UserInfo.GetUserInfo().PvpInformation.State.CurrentValue == PvpInfo.StateType.Start)
            {
                _mainAnimator.SetInteger(BUTTONS_STATE_ANIMATOR_INT, 0);
            }
        }

        public void Dispose()
        {
            // The child controller is disposed first, then this controller's own subscriptions.
            _gameModeAnimatorController.Dispose();
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void SetInstantTransition()
        {
            _gameModeAnimatorController.SetInstantTransition();
        }
    }
}
