// Stand-in for the engine's UnityEngine.AnimatorClipInfo.
namespace UnityEngine
{
    public struct AnimatorClipInfo
    {
        private AnimationClip m_Clip;
        /// <summary>
        /// Unlike Unity, weight has no public getter.
        /// </summary>
        private float m_Weight;

        internal AnimatorClipInfo(AnimationClip clip, float weight)
        {
            m_Clip = clip;
            m_Weight = weight;
        }

        public AnimationClip clip
        {
            get { return m_Clip; }
        }
    }
}
