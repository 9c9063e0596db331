// Stand-in for the engine's UnityEngine.LightmapData.
namespace UnityEngine
{
    public sealed class LightmapData
    {
    }
}
