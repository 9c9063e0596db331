/*
 * Turns a named Mecanim event into a parameter write on this object's Animator. Events arrive on
 * "MecanimEventBroadcaster.MecanimEvent" together with the sending object. Only an event whose
 * name equals _animationEvent acts. The configured type chooses whether to set a trigger, bool,
 * integer or float, using the matching public value field. The sender is ignored, so a same-named
 * event from any object takes effect.
 */
using System;
using UnityEngine;

namespace GamePlay.CutScenes
{
    [RequireComponent(typeof(Animator))]
    public class MecanimEventPassToAnimator : MonoBehaviour
    {
        public enum AnimatorEventTypes { Trigger, Bool, Integer, Float }

        [SerializeField] private string _animationEvent;
        [SerializeField] private string _animatorParameterName;
        [SerializeField] private AnimatorEventTypes _animatorEventType;

        /// <summary>
        /// Only the value field that matches AnimatorEventType is read; the other two are ignored.
        /// </summary>
        [HideInInspector] public bool AnimatorParameterBool;
        [HideInInspector] public int AnimatorParameterInteger;
        [HideInInspector] public float AnimatorParameterFloat;

        private IDisposable _animationEventSubscription;

        public AnimatorEventTypes AnimatorEventType { get { return _animatorEventType; } }

        void OnEnable()
        {
            _animationEventSubscription = CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent", OnMecanimEvent);
        }

        void OnDisable()
        {
			Assets.Scripts.Common.Utils.DisposeAndSetNull( ref _animationEventSubscription );
        }

        private void OnMecanimEvent(string eventName, GameObject fromGameObject)
        {
            if (eventName != _animationEvent)
            {
                return;
            }

            // The Animator is looked up on every matching event; RequireComponent ensures that one
            // exists.
            var animator = GetComponent<Animator>();
            switch (_animatorEventType)
            {
                case AnimatorEventTypes.Trigger:
                    animator.SetTrigger(_animatorParameterName);
                    break;
                case AnimatorEventTypes.Bool:
                    animator.SetBool(_animatorParameterName, AnimatorParameterBool);
                    break;
                case AnimatorEventTypes.Integer:
                    animator.SetInteger(_animatorParameterName, AnimatorParameterInteger);
                    break;
                case AnimatorEventTypes.Float:
                    animator.SetFloat(_animatorParameterName, AnimatorParameterFloat);
                    break;
            }
        }
    }
}
