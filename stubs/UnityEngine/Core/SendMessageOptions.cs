// Stand-in for the engine's UnityEngine.SendMessageOptions.
namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }
}
