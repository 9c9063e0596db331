// Stand-in for the engine's UnityEngine.Playables.PlayableGraph: keeps its outputs and play state; evaluates nothing.
using System.Collections.Generic;
using UnityEngine.Animations;

namespace UnityEngine.Playables
{
    public struct PlayableGraph
    {
        internal class Data
        {
            public string Name;
            public bool Playing;
            public bool Destroyed;
            public DirectorUpdateMode UpdateMode = DirectorUpdateMode.GameTime;
            public readonly List<AnimationPlayableOutput> Outputs = new List<AnimationPlayableOutput>();
        }

        internal readonly Data _data;

        private PlayableGraph(Data data)
        {
            _data = data;
        }

        public static PlayableGraph Create()
        {
            return Create(null);
        }

        public static PlayableGraph Create(string name)
        {
            Data data = new Data();
            data.Name = name;
            return new PlayableGraph(data);
        }

        public bool IsValid()
        {
            return _data != null && !_data.Destroyed;
        }

        public void Play()
        {
            if (!IsValid())
            {
                return;
            }
            // Play only sets the flag and calls Apply once on each output; no later evaluation
            // follows, whereas Unity evaluates a playing graph on every update.
            _data.Playing = true;
            foreach (AnimationPlayableOutput output in _data.Outputs)
            {
                output.Apply();
            }
        }

        public void Stop()
        {
            if (IsValid())
            {
                _data.Playing = false;
            }
        }

        public void Destroy()
        {
            if (_data != null)
            {
                _data.Destroyed = true;
                _data.Playing = false;
                _data.Outputs.Clear();
            }
        }

        public void SetTimeUpdateMode(DirectorUpdateMode value)
        {
            if (IsValid())
            {
                _data.UpdateMode = value;
            }
        }
    }
}
