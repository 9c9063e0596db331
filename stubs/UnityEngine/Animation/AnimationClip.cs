// Stand-in for the engine's UnityEngine.AnimationClip: its length, settings and events.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Motion
    {
        private readonly List<AnimationEvent> _events = new List<AnimationEvent>();

        public AnimationClip()
        {
        }

        /// <summary>
        /// Settable here, while Unity's length is read-only and taken from the clip's curves.
        /// </summary>
        public float length { get; set; }

        public WrapMode wrapMode { get; set; }

        public AnimationEvent[] events
        {
            get { return _events.ToArray(); }
            set
            {
                _events.Clear();
                if (value != null) _events.AddRange(value);
                _events.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }
    }
}
