// Stand-in for the engine's UnityEngine.SpriteMeshType.
namespace UnityEngine
{
    public enum SpriteMeshType
    {
        Tight = 1
    }
}
