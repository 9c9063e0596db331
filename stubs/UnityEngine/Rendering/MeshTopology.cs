// Stand-in for the engine's UnityEngine.MeshTopology.
namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0
    }
}
