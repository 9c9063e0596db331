// Stand-in for the engine's UnityEngine.AnimatorUpdateMode.
namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        UnscaledTime = 2
    }
}
