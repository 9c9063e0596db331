// Stand-in for the engine's UnityEngine.LightRenderMode.
namespace UnityEngine
{
    public enum LightRenderMode
    {
        ForceVertex = 2
    }
}
