// Stand-in for the engine's UnityEngine.RenderTextureReadWrite.
namespace UnityEngine
{
    public enum RenderTextureReadWrite
    {
        Default = 0
    }
}
