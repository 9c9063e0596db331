// Stand-in for the engine's UnityEngine.Animations.AnimationMixerPlayable: keeps its input weights.
using UnityEngine.Playables;

namespace UnityEngine.Animations
{
    public struct AnimationMixerPlayable : IPlayable
    {
        private readonly PlayableHandle _handle;

        private AnimationMixerPlayable(PlayableHandle handle)
        {
            _handle = handle;
        }

        public static AnimationMixerPlayable Create(PlayableGraph graph)
        {
            return Create(graph, 0, false);
        }

        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount)
        {
            return Create(graph, inputCount, false);
        }

        /// <summary>
        /// normalizeWeights is ignored here, while Unity's mixer scales its input weights to sum to
        /// one.
        /// </summary>
        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount, bool normalizeWeights)
        {
            PlayableHandle.Node node = new PlayableHandle.Node();
            node.Graph = graph._data;
            for (int i = 0; i < inputCount; i++)
            {
                node.Weights.Add(0f);
            }
            return new AnimationMixerPlayable(new PlayableHandle(node));
        }

        public PlayableHandle GetHandle()
        {
            return _handle;
        }

        public void Destroy()
        {
            if (_handle._node != null) _handle._node.Destroyed = true;
        }

        public static implicit operator Playable(AnimationMixerPlayable playable)
        {
            return new Playable(playable.GetHandle());
        }
    }
}
