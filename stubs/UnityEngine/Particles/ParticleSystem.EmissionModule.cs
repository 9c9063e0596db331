// Stand-in for the engine's UnityEngine.ParticleSystem.EmissionModule: reads and writes the settings of its system.
namespace UnityEngine
{
    public sealed partial class ParticleSystem
    {
        public struct EmissionModule
        {
            private readonly ParticleSystem m_ParticleSystem;

            internal EmissionModule(ParticleSystem particleSystem)
            {
                m_ParticleSystem = particleSystem;
            }

            public bool enabled
            {
                get { return m_ParticleSystem._emissionEnabled; }
                set { m_ParticleSystem._emissionEnabled = value; }
            }
        }
    }
}
