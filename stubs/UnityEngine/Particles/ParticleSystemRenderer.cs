// Stand-in for the engine's UnityEngine.ParticleSystemRenderer.
namespace UnityEngine
{
    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }

        public Mesh mesh { get; set; }

        public Material trailMaterial { get; set; }

        public float lengthScale { get; set; } = 2f;

        public float velocityScale { get; set; }

        public float cameraVelocityScale { get; set; }

        public float minParticleSize { get; set; }

        public float maxParticleSize { get; set; } = 0.5f;

        public Vector3 pivot { get; set; }

        public float sortingFudge { get; set; }
    }
}
