// Stand-in for the engine's UnityEngine.TextAnchor.
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5
    }
}
