// Stand-in for the engine's UnityEngine.AnimationState: the play state of one clip of an Animation.
namespace UnityEngine
{
    public sealed class AnimationState
    {
        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
            wrapMode = clip != null ? clip.wrapMode : WrapMode.Default;
        }

        public AnimationClip clip { get; private set; }

        public string name { get; set; }

        public bool enabled { get; set; }

        public float weight { get; set; }

        public WrapMode wrapMode { get; set; }

        public float time { get; set; }

        public float speed { get; set; } = 1f;

        public int layer { get; set; }

        public float length
        {
            get { return clip != null ? clip.length : 0f; }
        }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 1f; }
            set { time = value * length; }
        }

        public float normalizedSpeed
        {
            get { return length > 0f ? speed / length : speed; }
            set { speed = value * length; }
        }
    }
}
