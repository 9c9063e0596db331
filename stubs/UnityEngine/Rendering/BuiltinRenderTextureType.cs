// Stand-in for the engine's UnityEngine.Rendering.BuiltinRenderTextureType.
namespace UnityEngine.Rendering
{
    public enum BuiltinRenderTextureType
    {
        None = 0
    }
}
