/*
 * On/off button that shows its state through the isOn bool of the Animator on the same GameObject.
 * _isEnabled holds the state and is written to the animator on each enable, start, click or
 * SetState call.
 */
using Common;
using UnityEngine;
using Yarx;

namespace UI.Screens.Settings
{
    public class SwitchButton : MonoBehaviour
    {
        private const string IS_ON_ANIMATOR_BOOL = "isOn";

        private Animator _animator;

        private bool _isEnabled;

        /// <summary>
        /// Unity calls OnEnable before Start, so on the first enable this applies the default
        /// false; after later re-enables it restores the last state.
        /// </summary>
        private void OnEnable()
        {
            SetState(_isEnabled);
        }

        void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        /// <summary>
        /// SoundButton calls this first and then applies its stored state.
        /// </summary>
        protected virtual void Start()
        {
            SetState(false);
        }

        public virtual void OnClick()
        {
            SetState(!_isEnabled);
        }

        protected void SetState(bool isEnabled)
        {
            _isEnabled = isEnabled;
            _animator.SetBool(IS_ON_ANIMATOR_BOOL, _isEnabled);
        }
    }
}
