/*
 * Runs a caller-supplied action against the animator whenever the component is enabled, so
 * animator values are reapplied each time the object comes back. Only the latest action is kept.
 * It also runs at once if the component is already active when it is handed in.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace UI.Screens.AnotherPlayerProfile
{
    [RequireComponent(typeof(Animator))]
    public class AnimatorValueSetter : MonoBehaviour
    {
        /// <summary>
        /// Gets the animator.
        /// </summary>
        public Animator Animator
        {
            get { return _animator; }
        }

        [SerializeField]
        private Animator _animator;

        private Action<Animator> _doOnEnable;

        #region Methods

        /// <summary>
        /// Executes the action when this instance is enabled.
        /// </summary>
        /// <param name="doOnEnable">the action to execute</param>
        public void DoOnEnable(Action<Animator> doOnEnable)
        {
            _doOnEnable = doOnEnable;

            if (isActiveAndEnabled)
            {
                DoOnEnable();
            }
        }

        #endregion

        #region Behavior Methods

        private void OnEnable()
        {
            DoOnEnable();
        }

        private void DoOnEnable()
        {
            if (_doOnEnable != null && _animator != null)
            {
                _doOnEnable(_animator);

                // Evaluating the animator with zero elapsed time makes the values just set take
                // effect at once, without advancing playback.
                _animator.Update(0f);
            }
        }

        #endregion
    }
}
