// Stand-in for the engine's UnityEngine.Animations.AnimationPlayableOutput: hands the source clip to its Animator as the playing state.
using UnityEngine.Playables;

namespace UnityEngine.Animations
{
    public struct AnimationPlayableOutput
    {
        private class Data
        {
            public string Name;
            public Animator Target;
            public PlayableHandle Source;
        }

        private readonly Data _data;

        private AnimationPlayableOutput(Data data)
        {
            _data = data;
        }

        public static AnimationPlayableOutput Null
        {
            get { return new AnimationPlayableOutput(null); }
        }

        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            Data data = new Data();
            data.Name = name;
            data.Target = target;
            AnimationPlayableOutput output = new AnimationPlayableOutput(data);
            if (graph._data != null)
            {
                graph._data.Outputs.Add(output);
            }
            return output;
        }

        public void SetSourcePlayable<U>(U value) where U : struct, IPlayable
        {
            if (_data == null)
            {
                return;
            }
            _data.Source = value.GetHandle();
            PlayableGraph.Data graph = _data.Source._node != null ? _data.Source._node.Graph : null;
            if (graph != null && graph.Playing)
            {
                Apply();
            }
        }

        internal void Apply()
        {
            // Only a source that holds a clip is played, from its start on layer 0, so a mixer
            // source plays nothing here, while Unity evaluates the whole graph into the Animator.
            if (_data == null || _data.Target == null || _data.Source._node == null || _data.Source._node.Clip == null)
            {
                return;
            }
            _data.Target.Play(_data.Source._node.Clip.name, 0, 0f);
        }
    }
}
