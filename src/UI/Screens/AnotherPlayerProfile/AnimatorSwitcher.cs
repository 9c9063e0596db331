/*
 * Mirrors the component's own enabled state into a bool animator parameter: enabling sets the
 * parameter named by _triggerName to true, and disabling sets it to false.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace UI.Screens.AnotherPlayerProfile
{
    public class AnimatorSwitcher : MonoBehaviour
    {
        [UsedImplicitly]
        [SerializeField]
        private Animator _animator;

        [UsedImplicitly]
        [SerializeField]
        private string _triggerName;

        #region Behavior Methods

        private void OnEnable()
        {
            Toggle(true);
        }

        private void OnDisable()
        {
            Toggle(false);
        }

        #endregion

        #region Methods

        private void Toggle(bool state)
        {
            _animator.SetBool(_triggerName, state);
        }

        #endregion
    }
}
