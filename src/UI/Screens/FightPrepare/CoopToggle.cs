/*
 * A two-state switch between solo play with a companion (Single) and co-op (Coop). It exposes the
 * state as the observable ToogleState and as an optional callback. UpdateState is the only place
 * the state changes, and it returns early when the state is unchanged, so triggers, label changes
 * and the callback fire only on real changes. First-terror mode keeps Single; otherwise each
 * enable returns the toggle to Coop.
 */
using System;
using ServerSide;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;
using Yarx.Subjects;

namespace UI.Screens.FightPrepare
{
    [RequireComponent(typeof(Animator))]
    public class CoopToggle : MonoBehaviour
    {
        public enum State
        {
            Single,
            Coop
        }

        /// <summary>
        /// Starts at Coop, so SetIsFirstTerror(false) makes no change until the state has moved.
        /// </summary>
        public UnityBehavior<State> ToogleState = new UnityBehavior<State>(State.Coop);

        [SerializeField]
        private Text _coopLabel;
        [SerializeField]
        private Text _companionLabel;
        [SerializeField]
        private Button _companionHandler;

        private const string SHOW_COOP_TRIGGER = "ShowCoop";
        private const string SHOW_COMPANION_TRIGGER = "ShowCompanion";
        
        private Animator _animator;
        private Action<State> _onChangeState;
        private UserInfo _userInfo;
        private bool _isFirstTerror;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
            _userInfo = UserInfo.GetUserInfo();
            _isFirstTerror = false;
        }

        public void SetIsFirstTerror(bool value)
        {
            _isFirstTerror = value;
            if (_isFirstTerror) OnCompanionClick(); else OnCoopClick();
        }
        
        private void OnEnable()
        {
            // The first-terror switch happens before Reset, which then leaves Single in place
            // because _isFirstTerror is true.
            if (_isFirstTerror) OnCompanionClick();
            Reset();
        }

        private void Reset()
        {
            // Reset re-enables the companion button. A following switch to Coop disables it again,
            // but when the state is already Coop the button stays enabled.
            _companionHandler.enabled = true;

            if (!_isFirstTerror && ToogleState.CurrentValue != State.Coop)
            {
                OnCoopClick();
            }
        }

        public void Initialize(Action<State> callback)
        {
            _onChangeState = callback;
        }

        public bool IsCoop()
        {
            return ToogleState.CurrentValue == State.Coop;
        }

        public void OnCompanionClick()
        {
            UpdateState(State.Single, SHOW_COMPANION_TRIGGER);
        }

        public void OnCoopClick()
        {
            UpdateState(State.Coop, SHOW_COOP_TRIGGER);
        }

        private void UpdateState(State state, string animatoinTrigger)
        {
            if (ToogleState.CurrentValue == state)
                return;

            // The active option's label aligns left and the other aligns right.
            _companionLabel.alignment = (state == State.Single) ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight;
            _coopLabel.alignment = (state == State.Coop) ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight;

            _animator.SetTrigger(animatoinTrigger);
            ToogleState.OnNext(state);
            // The companion button only responds while Single is active.
            _companionHandler.enabled = (ToogleState.CurrentValue == State.Single);
            _onChangeState.SafeInvoke(state);
        }
    }
}
