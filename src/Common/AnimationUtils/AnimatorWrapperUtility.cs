/*
 * Gives a GameObject a uniform IAnimator. An AnimatorWrapper component on the object is returned
 * as it is. Otherwise a plain Animator is wrapped in a private adapter that passes each parameter
 * call through unchanged, and null is returned when the object has neither.
 */
using UnityEngine;

namespace Common.AnimationUtils
{
    public static class AnimatorWrapperUtility
    {
        public static IAnimator GetAnimator(this GameObject gameObject)
        {
            // The wrapper component is checked first, so it wins when an object carries both it
            // and a plain Animator.
            var animatorWrapper = gameObject.GetComponent<AnimatorWrapper>();
            if (animatorWrapper != null) return animatorWrapper;

            var animator = gameObject.GetComponent<Animator>();
            // A new adapter is allocated on each call, so two calls on the same object return
            // different instances.
            return animator != null ? new AnimatorWrapperInternal(animator) : null;
        }

        private sealed class AnimatorWrapperInternal : IAnimator
        {
            private readonly Animator _animator;

            public AnimatorWrapperInternal(Animator animator)
            {
                _animator = animator;
            }
            
            public void SetBool(string key, bool value)
            {
                _animator.SetBool(key, value);
            }

            public void SetInteger(string key, int value)
            {
                _animator.SetInteger(key, value);
            }

            public void SetTrigger(string key)
            {
                _animator.SetTrigger(key);
            }

            public void ResetTrigger(string key)
            {
                _animator.ResetTrigger(key);
            }
        }
    }
}
