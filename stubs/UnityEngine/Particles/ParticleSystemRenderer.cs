// Stand-in for the engine's UnityEngine.ParticleSystemRenderer.
namespace UnityEngine
{
    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
