// Stand-in for the engine's UnityEngine.AnimatorStateInfo.
namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, only fullPathHash, normalizedTime and length are readable; IsName,
    /// shortNameHash and loop are absent.
    /// </summary>
    public struct AnimatorStateInfo
    {
        private int m_FullPath;
        private int m_Name;
        private float m_Length;
        private float m_NormalizedTime;
        private float m_Speed;
        private float m_SpeedMultiplier;
        private int m_Tag;
        private bool m_Loop;

        internal AnimatorStateInfo(int fullPath, int name, int tag, float length, float normalizedTime, float speed, bool loop)
        {
            m_FullPath = fullPath;
            m_Name = name;
            m_Tag = tag;
            m_Length = length;
            m_NormalizedTime = normalizedTime;
            m_Speed = speed;
            m_SpeedMultiplier = 1f;
            m_Loop = loop;
        }

        public int fullPathHash
        {
            get { return m_FullPath; }
        }

        public float normalizedTime
        {
            get { return m_NormalizedTime; }
        }

        public float length
        {
            get { return m_Length; }
        }
    }
}
