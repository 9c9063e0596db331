// Stand-in for the engine's UnityEngine.ParticleSystem.ShapeModule: reads and writes the settings of its system.
namespace UnityEngine
{
    public sealed partial class ParticleSystem
    {
        public struct ShapeModule
        {
            private readonly ParticleSystem m_ParticleSystem;

            internal ShapeModule(ParticleSystem particleSystem)
            {
                m_ParticleSystem = particleSystem;
            }

            public float angle
            {
                get { return m_ParticleSystem._shapeAngle; }
                set { m_ParticleSystem._shapeAngle = value; }
            }

            public Vector3 position
            {
                get { return m_ParticleSystem._shapePosition; }
                set { m_ParticleSystem._shapePosition = value; }
            }
        }
    }
}
