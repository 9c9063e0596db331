// The engine's part of an animator's clip that ends in an event: the clip that a trigger starts (or, without a trigger,
// the clip it plays once its animator is on and, if it has them, one of the bool parameters that start it is set and the
// int parameter that starts it is not 0, or has its value if it has one, as a screen's default state once the screen shows)
// plays for a second and ends with its event, a message to its object's scripts (an animation event, with its argument if
// it has one) or an event on the main command stream (the state's MecanimSMBEventBroadcaster).
using System;
using UnityEngine;

namespace Example
{
    public class ClipEvent : MonoBehaviour
    {
        private const float ClipLength = 1f;

        public string Trigger;
        public string[] StartedBy = new string[0];
        public string StartedByInteger;
        public int StartedByValue;
        public string Message;
        public string Argument;
        public string StreamEvent;
        private float _played = -1f;

        // An animator starts again from its default state when its object shows.
        private void OnEnable()
        {
            _played = -1f;
        }

        private void Update()
        {
            var animator = GetComponent<Animator>();
            if (!string.IsNullOrEmpty(Trigger))
            {
                // The transition that the trigger starts takes it.
                if (animator.GetBool(Trigger))
                {
                    animator.ResetTrigger(Trigger);
                    _played = 0f;
                    return;
                }
            }
            else if (!animator.enabled || (StartedBy.Length > 0 && !Array.Exists(StartedBy, animator.GetBool))
                || (!string.IsNullOrEmpty(StartedByInteger) && animator.GetInteger(StartedByInteger) == 0)
                || (StartedByValue != 0 && animator.GetInteger(StartedByInteger) != StartedByValue))
            {
                _played = -1f;
                return;
            }
            else if (_played < 0f)
            {
                _played = 0f;
                return;
            }
            if (_played >= 0f && _played < ClipLength && (_played += Time.deltaTime) >= ClipLength)
            {
                if (string.IsNullOrEmpty(Message))
                {
                    CommandsStreams.Main.OnNext(StreamEvent);
                }
                else if (string.IsNullOrEmpty(Argument))
                {
                    gameObject.SendMessage(Message);
                }
                else
                {
                    gameObject.SendMessage(Message, Argument);
                }
            }
        }

        internal static ClipEvent Add(Component screen, string trigger, string message, string streamEvent = null)
        {
            var clip = screen.gameObject.AddComponent<ClipEvent>();
            clip.Trigger = trigger;
            clip.Message = message;
            clip.StreamEvent = streamEvent;
            return clip;
        }
    }
}
