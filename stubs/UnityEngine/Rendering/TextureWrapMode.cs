// Stand-in for the engine's UnityEngine.TextureWrapMode.
namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }
}
