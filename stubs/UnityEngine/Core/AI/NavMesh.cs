// Stand-in for the engine's UnityEngine.AI namespace (src names it in a using line only); NavMesh reduced to a marker.
namespace UnityEngine.AI
{
    public static class NavMesh
    {
    }
}
