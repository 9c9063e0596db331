// Stand-in for the engine's UnityEngine.ParticleSystem.MainModule: reads and writes the settings of its system.
namespace UnityEngine
{
    public sealed partial class ParticleSystem
    {
        public struct MainModule
        {
            private readonly ParticleSystem m_ParticleSystem;

            internal MainModule(ParticleSystem particleSystem)
            {
                m_ParticleSystem = particleSystem;
            }

            /// <summary>
            /// Unity rejects a change of duration while the system is playing and logs an error;
            /// this setter stores the value in any state.
            /// </summary>
            public float duration
            {
                get { return m_ParticleSystem._duration; }
                set { m_ParticleSystem._duration = value; }
            }

            public bool startSize3D
            {
                get { return m_ParticleSystem._startSize3D; }
                set { m_ParticleSystem._startSize3D = value; }
            }

            public MinMaxCurve startSizeX
            {
                get { return m_ParticleSystem._startSize; }
                set { m_ParticleSystem._startSize = value; }
            }

            public MinMaxCurve startSizeY
            {
                get { return m_ParticleSystem._startSizeY; }
                set { m_ParticleSystem._startSizeY = value; }
            }

            public MinMaxCurve startSizeZ
            {
                get { return m_ParticleSystem._startSizeZ; }
                set { m_ParticleSystem._startSizeZ = value; }
            }

            public float simulationSpeed
            {
                get { return m_ParticleSystem._simulationSpeed; }
                set { m_ParticleSystem._simulationSpeed = value; }
            }

            public int maxParticles
            {
                get { return m_ParticleSystem._maxParticles; }
                set { m_ParticleSystem._maxParticles = value; }
            }
        }
    }
}
