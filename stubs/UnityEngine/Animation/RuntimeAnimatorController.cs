// Stand-in for the engine's UnityEngine.RuntimeAnimatorController: its clips and declared parameters.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        internal readonly List<AnimationClip> _clips = new List<AnimationClip>();
        internal readonly List<AnimatorControllerParameter> _parameters = new List<AnimatorControllerParameter>();

        public AnimationClip[] animationClips
        {
            get { return _clips.ToArray(); }
        }
    }
}
