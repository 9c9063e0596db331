// Stand-in for the engine's UnityEngine.LOD.
namespace UnityEngine
{
    public struct LOD
    {
    }
}
