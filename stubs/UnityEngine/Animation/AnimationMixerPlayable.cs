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

        public bool IsValid()
        {
            return _handle.IsValid();
        }

        public int GetInputCount()
        {
            return _handle._node != null ? _handle._node.Weights.Count : 0;
        }

        public void SetInputCount(int value)
        {
            if (_handle._node == null) return;
            while (_handle._node.Weights.Count < value) _handle._node.Weights.Add(0f);
            while (_handle._node.Weights.Count > value) _handle._node.Weights.RemoveAt(_handle._node.Weights.Count - 1);
        }

        public void SetInputWeight(int inputIndex, float weight)
        {
            if (_handle._node != null && inputIndex >= 0 && inputIndex < _handle._node.Weights.Count)
            {
                _handle._node.Weights[inputIndex] = weight;
            }
        }

        public float GetInputWeight(int inputIndex)
        {
            if (_handle._node != null && inputIndex >= 0 && inputIndex < _handle._node.Weights.Count)
            {
                return _handle._node.Weights[inputIndex];
            }
            return 0f;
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
