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

            public float duration
            {
                get { return m_ParticleSystem._duration; }
                set { m_ParticleSystem._duration = value; }
            }

            public bool loop
            {
                get { return m_ParticleSystem._loop; }
                set { m_ParticleSystem._loop = value; }
            }

            public bool playOnAwake
            {
                get { return m_ParticleSystem._playOnAwake; }
                set { m_ParticleSystem._playOnAwake = value; }
            }

            public MinMaxCurve startDelay
            {
                get { return m_ParticleSystem._startDelay; }
                set { m_ParticleSystem._startDelay = value; }
            }

            public MinMaxCurve startLifetime
            {
                get { return m_ParticleSystem._startLifetime; }
                set { m_ParticleSystem._startLifetime = value; }
            }

            public bool startSize3D
            {
                get { return m_ParticleSystem._startSize3D; }
                set { m_ParticleSystem._startSize3D = value; }
            }

            public MinMaxCurve startSize
            {
                get { return m_ParticleSystem._startSize; }
                set { m_ParticleSystem._startSize = value; }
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

            public MinMaxCurve startRotation
            {
                get { return m_ParticleSystem._startRotation; }
                set { m_ParticleSystem._startRotation = value; }
            }

            public MinMaxGradient startColor
            {
                get { return m_ParticleSystem._startColor; }
                set { m_ParticleSystem._startColor = value; }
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
