// Stand-in for the engine's UnityEngine.RenderingPath.
namespace UnityEngine
{
    public enum RenderingPath
    {
        UsePlayerSettings = -1,
        Forward = 1
    }
}
