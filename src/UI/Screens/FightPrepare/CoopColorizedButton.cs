/*
 * Drives the Animator's "isColorized" bool from three sources: coop state changes, pvp state
 * changes and a broadcast command carrying the value. Initialize caches the Animator and wires all
 * three subscriptions, so no handler can run before it. Whichever source fired last decides the
 * flag. Destroying the object releases the subscriptions.
 */
using Assets.Scripts.Common;
using UI.Screens.FightPrepare.Coop;
using UI.Screens.FightPrepare.Pvp;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.FightPrepare
{
    public class CoopColorizedButton : MonoBehaviour
    {
        public const string EVENT_SET_COLORIZED = "CoopColorizedButton.EventSetColorized";

        private UnityBehavior<CoopController.CoopState> _coopState;
        private UnityBehavior<PvpController.PvpState> _pvpState;
        private Animator _animator;
        private CompositeDisposable _subscriptions;

        public void Initialize(UnityBehavior<CoopController.CoopState> coopState,
                               UnityBehavior<PvpController.PvpState> pvpState)
        {
            _pvpState = pvpState;
            _coopState = coopState;
            _animator = GetComponent<Animator>();

            // A repeated Initialize first drops the old subscriptions, so the handlers are never
            // attached twice.
            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new CompositeDisposable
            {
                coopState.Subscribe(OnCoopStateChanged),
                pvpState.Subscribe(OnPvpStateChanged),
                CommandsStreams.Main.Subscribe<bool>(EVENT_SET_COLORIZED, OnEventSetColorized)
            };
        }

        private void OnEventSetColorized(bool colorized)
        {
            _animator.SetBool("isColorized", colorized);
        }

        private void OnPvpStateChanged(PvpController.PvpState state)
        {
            // Any pvp state clears the flag, whatever its value.
            _animator.SetBool("isColorized", false);
        }


        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnCoopStateChanged(CoopController.CoopState state)
        {
            // The argument is ignored and the stored behaviour's current value is read instead:
            // None or AllyPrepare count as normal and clear the flag, so Search, for example,
            // turns it on.
            var isNormalMode = _coopState == null || _coopState.CurrentValue == CoopController.CoopState.None ||
                               _coopState.CurrentValue == CoopController.CoopState.AllyPrepare;
            _animator.SetBool("isColorized", !isNormalMode);
        }
    }
}
