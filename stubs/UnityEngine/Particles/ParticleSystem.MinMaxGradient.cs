// Stand-in for the engine's UnityEngine.ParticleSystem.MinMaxGradient.
namespace UnityEngine
{
    public sealed partial class ParticleSystem
    {
        public struct MinMaxGradient
        {
            private Color m_Color;
            private Gradient m_Gradient;

            public MinMaxGradient(Color color)
            {
                m_Color = color;
                m_Gradient = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                m_Color = Color.black;
                m_Gradient = gradient;
            }

            public Color color
            {
                get { return m_Color; }
                set { m_Color = value; }
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }

            public static implicit operator MinMaxGradient(Gradient gradient)
            {
                return new MinMaxGradient(gradient);
            }
        }
    }
}
