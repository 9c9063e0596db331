// Stand-in for the engine's UnityEngine.Animations.AnimationClipPlayable.
using UnityEngine.Playables;

namespace UnityEngine.Animations
{
    public struct AnimationClipPlayable : IPlayable
    {
        private readonly PlayableHandle _handle;

        private AnimationClipPlayable(PlayableHandle handle)
        {
            _handle = handle;
        }

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
        {
            PlayableHandle.Node node = new PlayableHandle.Node();
            node.Graph = graph._data;
            node.Clip = clip;
            return new AnimationClipPlayable(new PlayableHandle(node));
        }

        public PlayableHandle GetHandle()
        {
            return _handle;
        }

        public void Destroy()
        {
            if (_handle._node != null) _handle._node.Destroyed = true;
        }

        public static implicit operator Playable(AnimationClipPlayable playable)
        {
            return new Playable(playable.GetHandle());
        }
    }
}
