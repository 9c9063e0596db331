// Stand-in for the engine's UnityEngine.Playables.PlayableHandle: refers to one node of a graph.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public struct PlayableHandle
    {
        internal class Node
        {
            public PlayableGraph.Data Graph;
            public AnimationClip Clip;
            public readonly List<float> Weights = new List<float>();
            public bool Destroyed;
        }

        internal readonly Node _node;

        internal PlayableHandle(Node node)
        {
            _node = node;
        }

        public static PlayableHandle Null
        {
            get { return new PlayableHandle(null); }
        }
    }
}
