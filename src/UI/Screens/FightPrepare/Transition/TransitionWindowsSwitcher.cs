/*
 * Drives the transition window animator from three command-stream events while enabled. The state
 * event either triggers the mission animation and marks siege, or rebinds the animator. The siege
 * event sets the isSiege flag, and the enable event switches the animator on or off. Subscriptions
 * are disposed on disable.
 */
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;

namespace UI.Screens.FightPrepare.Transition
{
    public class TransitionWindowsSwitcher : MonoBehaviour
    {
        public const string EVENT_SET_STATE = "TransitionWindowsSwitcher.SetState";
        public const string EVENT_SET_SIEGE_STATE = "TransitionWindowsSwitcher.SetSiegeState";
        public const string EVENT_SET_ANIMATOR_ENABLE = "TransitionWindowsSwitcher.SetAnimatorEnable";

        [SerializeField] private Animator _animator;

        private System.IDisposable _subscriptions;

        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<bool>(EVENT_SET_STATE, OnSetState),
                CommandsStreams.Main.Subscribe<bool>(EVENT_SET_SIEGE_STATE, OnSetSiegeState),
                CommandsStreams.Main.Subscribe<bool>(EVENT_SET_ANIMATOR_ENABLE, OnSetAnimatorEnable)
            };
        }

        private void OnSetState(bool isMission)
        {
            // The enable event may have switched the animator off, and the trigger and Rebind
            // below need it running.
            if (!_animator.enabled)
            {
                _animator.enabled = true;
            }

            if (isMission)
            {
                _animator.SetTrigger("Mission");

                // Entering the mission state also sets the siege flag, matching what the siege
                // event would do.
                OnSetSiegeState(true);
            }
            else
            {
                // Rebind returns the animator to its initial state instead of playing a
                // transition.
                _animator.Rebind();
            }
        }

        private void OnSetSiegeState(bool isSiege)
        {
            _animator.SetBool("isSiege", isSiege);
        }

        private void OnSetAnimatorEnable(bool enable)
        {
            _animator.enabled = enable;
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
