/*
 * Fires the animator's "StartAnim" trigger when EVENT_START_ANIMATION is published. If the object
 * is inactive at that moment, the trigger is deferred to its next OnEnable. The subscription is
 * made in Awake and kept while the object is alive, so events are still seen while it is disabled.
 * OnAnimationEnded republishes the end of the animation as EVENT_ANIMATION_ENDED.
 */
using System;
using JetBrains.Annotations;
using Yarx.Extentions;
using UnityEngine;

namespace UI.Screens.Helicopters
{
    [RequireComponent(typeof(Animator))]
    public class AnimatedBackground : MonoBehaviour
    {
        public const string EVENT_START_ANIMATION = "AnimatedBackground.StartAnimation";
        public const string EVENT_ANIMATION_ENDED = "AnimatedBackground.AnimationEnded";

        private Animator _animator;

        [SerializeField]
        private bool _activateOnEnable;

        private bool _shouldAnimateOnEnableOnce;

        // Unity lifecycle
        private void Awake()
        {
            _animator = GetComponent<Animator>();
            CommandsStreams.Main.Subscribe(EVENT_START_ANIMATION, AnimateBackground).WhileAlive(this);
        }

        private void AnimateBackground()
        {
            if (gameObject.activeInHierarchy)
            {
                _animator.SetTrigger("StartAnim");
            }
            else
            {
                // A trigger set on an inactive animator would not play, so the request is
                // remembered and played once on the next enable.
                _shouldAnimateOnEnableOnce = true;
            }
        }

        [UsedImplicitly]
        public void OnAnimationEnded()
        {
            CommandsStreams.Main.OnNext(EVENT_ANIMATION_ENDED);
        }

        private void OnEnable()
        {
            if (_activateOnEnable || _shouldAnimateOnEnableOnce)
            {
                _animator.SetTrigger("StartAnim");
                // Clears the deferred flag so the deferred request plays only once, while
                // _activateOnEnable keeps firing on every enable.
                _shouldAnimateOnEnableOnce = false;
            }
        }
    }
}
