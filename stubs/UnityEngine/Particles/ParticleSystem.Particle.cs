// Stand-in for the engine's UnityEngine.ParticleSystem.Particle.
namespace UnityEngine
{
    public sealed partial class ParticleSystem
    {
        public struct Particle
        {
            public Vector3 position { get; set; }

            public float remainingLifetime { get; set; }

            public float startLifetime { get; set; }

            public Color32 startColor { get; set; }

            public Vector3 axisOfRotation { get; set; }

            public float startSize { get; set; }

            public float rotation { get; set; }
        }
    }
}
