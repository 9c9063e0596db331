// Stand-in for the engine's UnityEngine.BoneWeight.
namespace UnityEngine
{
    public struct BoneWeight
    {
    }
}
