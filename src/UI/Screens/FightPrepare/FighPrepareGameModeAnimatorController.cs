/*
 * Drives the fight prepare screen's game mode Animator from slot state, coop state and coop toggle
 * state. Slot state sets the SlotState integer and the isTerror bool, and any coop state other
 * than None forces the integer to 2. The toggle state fires the companion or coop trigger only
 * when a tracked visibility flag changes. The constructor subscribes to all three behaviours, and
 * Dispose releases them. OnDisable rebinds the Animator and restores the flag.
 */
using System;
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.FightPrepare
{
    public class FighPrepareGameModeAnimatorController : IDisposable
    {
        private const string SLOT_STATE_ANIMATOR_INT = "SlotState";
        private const string TRIGGER_TO_COMPANION = "toCompanion";
        private const string TRIGGER_TO_ALLY = "toCoop";
        private const string IS_TERROR_FLAG = "isTerror";

        private const string SET_COMPANION_BY_DEFAULT = "InstantTransition";

        private readonly Animator _gameModeAnimator;
        private CompositeDisposable _subscriptions;
        private readonly UnityBehavior<FightPrepareScreen.FightPrepareSlotState> _slotState;
        private readonly UnityBehavior<CoopToggle.State> _coopToogleState;
        private readonly UnityBehavior<Coop.CoopController.CoopState> _coopState;
        /// <summary>
        /// Records which trigger fired last; it starts true, so an initial Single fires toCompanion
        /// while an initial Coop fires nothing.
        /// </summary>
        private bool _isCoopModeVisible;

        public FighPrepareGameModeAnimatorController(Animator gameModeAnimator,
                                                     UnityBehavior<FightPrepareScreen.FightPrepareSlotState>
                                                         slotState,
                                                     UnityBehavior<Coop.CoopController.CoopState> coopState,
                                                     UnityBehavior<CoopToggle.State> coopToogleState)
        {
            _coopState = coopState;
            _coopToogleState = coopToogleState;
            _slotState = slotState;
            _gameModeAnimator = gameModeAnimator;
            _isCoopModeVisible = true;
            _subscriptions = new CompositeDisposable
            {
                _coopState.Subscribe(state => Update()),
                _slotState.Subscribe(UpdateSlotState),
                _coopToogleState.Subscribe(UpdateCoopToogleState)
            };
        }

        public void SetInstantTransition()
        {
            // Fires the instant transition trigger directly and leaves the visibility flag
            // unchanged.
            _gameModeAnimator.SetTrigger(SET_COMPANION_BY_DEFAULT);
        }

        private void UpdateCoopToogleState(CoopToggle.State state)
        {
            switch (state)
            {
                case CoopToggle.State.Single:
                    // Each trigger fires only on a real change: Single, Single, Coop fires
                    // toCompanion once and then toCoop once.
                    if (_isCoopModeVisible)
                    {
                        _isCoopModeVisible = false;
                        _gameModeAnimator.SetTrigger(TRIGGER_TO_COMPANION);
                    }
                    break;
                case CoopToggle.State.Coop:
                    if (!_isCoopModeVisible)
                    {
                        _isCoopModeVisible = true;
                        _gameModeAnimator.SetTrigger(TRIGGER_TO_ALLY);
                    }
                    break;
                default:
                    // Any toggle value other than Single and Coop throws.
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        public void OnDisable()
        {
            // Rebind resets the Animator, and the flag returns to its constructor value, so after
            // re-enabling, a Single state fires toCompanion again.
            _isCoopModeVisible = true;
            _gameModeAnimator.Rebind();
        }

        /// <summary>
        /// Reapplies both current values; the parent controller calls this on every applied update.
        /// </summary>
        public void Update()
        {
            UpdateSlotState(_slotState.CurrentValue);
            UpdateCoopToogleState(_coopToogleState.CurrentValue);
        }

        private void UpdateSlotState(FightPrepareScreen.FightPrepareSlotState state)
        {
            // isTerror follows the slot state even when coop overrides the integer below.
            SetIsTerrorFlag(state);

            // Example: slot Pvp during coop Search sets 2, not the 1 Pvp alone would give.
            if (_coopState.CurrentValue != Coop.CoopController.CoopState.None)
            {
                _gameModeAnimator.SetInteger(SLOT_STATE_ANIMATOR_INT, 2);
                return;
            }
            
            // Without-companion slots map to 2, Pvp to 1, and Mission, Ally, Terror and
            // FirstTerror to 0. Any other value throws.
            switch (state)
            {
                case FightPrepareScreen.FightPrepareSlotState.MissionWithoutCompanion:
                case FightPrepareScreen.FightPrepareSlotState.TerrorWithoutCompanion:
                    _gameModeAnimator.SetInteger(SLOT_STATE_ANIMATOR_INT, 2);
                    break;
                case FightPrepareScreen.FightPrepareSlotState.Mission:
                case FightPrepareScreen.FightPrepareSlotState.Ally:
                case FightPrepareScreen.FightPrepareSlotState.Terror:
                case FightPrepareScreen.FightPrepareSlotState.FirstTerror:
                    _gameModeAnimator.SetInteger(SLOT_STATE_ANIMATOR_INT, 0);
                    break;
                case FightPrepareScreen.FightPrepareSlotState.Pvp:
                    _gameModeAnimator.SetInteger(SLOT_STATE_ANIMATOR_INT, 1);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        private void SetIsTerrorFlag(FightPrepareScreen.FightPrepareSlotState state)
        {
            // FirstTerror and TerrorWithoutCompanion clear the flag. Ally and Terror fall to the
            // default and set it, as does any unlisted value, which never throws here.
            switch (state)
            {
                case FightPrepareScreen.FightPrepareSlotState.Mission:
                case FightPrepareScreen.FightPrepareSlotState.Pvp:
                case FightPrepareScreen.FightPrepareSlotState.MissionWithoutCompanion:
                case FightPrepareScreen.FightPrepareSlotState.TerrorWithoutCompanion:
                case FightPrepareScreen.FightPrepareSlotState.FirstTerror:
                    _gameModeAnimator.SetBool(IS_TERROR_FLAG, false);
                    break;
                default:
                    _gameModeAnimator.SetBool(IS_TERROR_FLAG, true);
                    break;
            }
        }

        public void Dispose()
        {
            // Only the subscriptions are released; the Animator is not reset.
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
