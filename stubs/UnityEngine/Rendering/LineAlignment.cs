// Stand-in for the engine's UnityEngine.LineAlignment.
namespace UnityEngine
{
    public enum LineAlignment
    {
        View = 0,
        Local = 1,
        TransformZ = 1
    }
}
