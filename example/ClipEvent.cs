// The engine's part of a screen's animator controller: the clip that a trigger starts (or, without a trigger, the clip
// its default state plays once the screen shows) plays for a second and ends with its event, a message to the screen's
// scripts (an animation event) or an event on the main command stream (the state's MecanimSMBEventBroadcaster).
using System.Collections;
using UnityEngine;

namespace Example
{
    public class ClipEvent : MonoBehaviour
    {
        private const float ClipLength = 1f;

        public string Trigger;
        public string Message;
        public string StreamEvent;

        private void OnEnable()
        {
            if (Trigger == null)
            {
                StartCoroutine(Play());
            }
        }

        // The transition that the trigger starts takes it.
        private void Update()
        {
            var animator = GetComponent<Animator>();
            if (Trigger != null && animator.GetBool(Trigger))
            {
                animator.ResetTrigger(Trigger);
                StartCoroutine(Play());
            }
        }

        private IEnumerator Play()
        {
            yield return new WaitForSeconds(ClipLength);
            if (Message != null)
            {
                gameObject.SendMessage(Message);
            }
            else
            {
                CommandsStreams.Main.OnNext(StreamEvent);
            }
        }

        internal static void Add(Component screen, string trigger, string message, string streamEvent = null)
        {
            var clip = screen.gameObject.AddComponent<ClipEvent>();
            clip.Trigger = trigger;
            clip.Message = message;
            clip.StreamEvent = streamEvent;
        }
    }
}
