/*
 * Replaces the Animator's controller with a serialized one when Set is called, and rebinds the
 * animator so the new controller takes effect; with no controller assigned, Set leaves the
 * animator unchanged.
 */
using UnityEngine;

namespace UI.Screens.FightPrepare.Transition
{
    [RequireComponent(typeof(Animator))]
    public sealed class TransitionRuntimeAnimatorContainer : MonoBehaviour
    {
        [SerializeField] private RuntimeAnimatorController _runtimeAnimatorController;

        public void Set()
        {
            var animator = GetComponent<Animator>();
            if (_runtimeAnimatorController == null)
            {
                return;
            }
            animator.runtimeAnimatorController = _runtimeAnimatorController;
            animator.Rebind();
        }
    }
}
