/*
 * Pairs an animation mixer playable with a list of clip indices attached to it, and answers by
 * linear search whether a given index is in that list.
 */
using System.Collections.Generic;
using UnityEngine.Animations;

namespace GamePlay.Animation
{
    public class PlayableIndex
    {
        public PlayableIndex(AnimationMixerPlayable playable)
        {
            Playable = playable;
            Clips = new List<int>();
        }

        public List<int> Clips { get; private set; }
        public AnimationMixerPlayable Playable { get; private set; }

        public bool ExistsClip(int index)
        {
            foreach (var i in Clips)
            {
                if (i == index)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
