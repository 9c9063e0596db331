// Stand-in for the engine's UnityEngine.ParticleSystem.MinMaxGradient.
namespace UnityEngine
{
    public sealed partial class ParticleSystem
    {
        public struct MinMaxGradient
        {
            private Color m_ColorMin;
            private Color m_ColorMax;
            private Gradient m_GradientMin;
            private Gradient m_GradientMax;

            public MinMaxGradient(Color color)
            {
                m_ColorMin = Color.black;
                m_ColorMax = color;
                m_GradientMin = null;
                m_GradientMax = null;
            }

            public MinMaxGradient(Color min, Color max)
            {
                m_ColorMin = min;
                m_ColorMax = max;
                m_GradientMin = null;
                m_GradientMax = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                m_ColorMin = Color.black;
                m_ColorMax = Color.black;
                m_GradientMin = null;
                m_GradientMax = gradient;
            }

            public Color color
            {
                get { return m_ColorMax; }
                set { m_ColorMax = value; }
            }

            public Color colorMin
            {
                get { return m_ColorMin; }
                set { m_ColorMin = value; }
            }

            public Color colorMax
            {
                get { return m_ColorMax; }
                set { m_ColorMax = value; }
            }

            public Gradient gradient
            {
                get { return m_GradientMax; }
                set { m_GradientMax = value; }
            }

            public Gradient gradientMin
            {
                get { return m_GradientMin; }
                set { m_GradientMin = value; }
            }

            public Gradient gradientMax
            {
                get { return m_GradientMax; }
                set { m_GradientMax = value; }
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
