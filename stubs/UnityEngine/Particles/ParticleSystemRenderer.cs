// Stand-in for the engine's UnityEngine.ParticleSystemRenderer.
namespace UnityEngine
{
    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }

        public Mesh mesh { get; set; }

        public Vector3 pivot { get; set; }
    }
}
