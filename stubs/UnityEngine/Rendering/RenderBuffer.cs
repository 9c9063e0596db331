// Stand-in for the engine's UnityEngine.RenderBuffer.
namespace UnityEngine
{
    public struct RenderBuffer
    {
    }
}
