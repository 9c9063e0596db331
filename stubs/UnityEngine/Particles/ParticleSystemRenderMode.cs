// Stand-in for the engine's UnityEngine.ParticleSystemRenderMode.
namespace UnityEngine
{
    public enum ParticleSystemRenderMode
    {
        Billboard = 0,
        Stretch = 1,
        HorizontalBillboard = 2,
        VerticalBillboard = 3,
        Mesh = 4,
        None = 5
    }
}
