// Stand-in for the engine's UnityEngine.TextureFormat.
namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4
    }
}
