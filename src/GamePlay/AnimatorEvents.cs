/*
 * Collects the string parameter of every animation event in the animator controller's clips, in
 * clip order, and maps between a position in that list and the string at it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GamePlay
{
    public class AnimatorEvents
    {
        private List<string> _events = new List<string>();

        public AnimatorEvents(Animator animator)
        {
            AnimationClip[] clips = animator.runtimeAnimatorController.animationClips;
            foreach (AnimationClip clip in clips)
            {
                foreach (AnimationEvent ev in clip.events)
                {
                    _events.Add(ev.stringParameter);
                }
            }
        }

        public string this[int i]
        {
            get
            {
                return _events[i];
            }
        }

        public int this[string name]
        {
            get
            {
                // Returns -1 when no event has that string, and the first index when the string
                // appears more than once.
                return _events.IndexOf(name);
            }
        }
    }
}
