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

            public bool enabled
            {
                get { return m_ParticleSystem._shapeEnabled; }
                set { m_ParticleSystem._shapeEnabled = value; }
            }

            public float angle
            {
                get { return m_ParticleSystem._shapeAngle; }
                set { m_ParticleSystem._shapeAngle = value; }
            }

            public float radius
            {
                get { return m_ParticleSystem._shapeRadius; }
                set { m_ParticleSystem._shapeRadius = value; }
            }

            public float arc
            {
                get { return m_ParticleSystem._shapeArc; }
                set { m_ParticleSystem._shapeArc = value; }
            }

            public Vector3 position
            {
                get { return m_ParticleSystem._shapePosition; }
                set { m_ParticleSystem._shapePosition = value; }
            }

            public Vector3 rotation
            {
                get { return m_ParticleSystem._shapeRotation; }
                set { m_ParticleSystem._shapeRotation = value; }
            }

            public Vector3 scale
            {
                get { return m_ParticleSystem._shapeScale; }
                set { m_ParticleSystem._shapeScale = value; }
            }
        }
    }
}
