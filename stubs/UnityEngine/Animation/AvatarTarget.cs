// Stand-in for the engine's UnityEngine.AvatarTarget.
namespace UnityEngine
{
    public enum AvatarTarget
    {
        Root = 0,
        Body = 1
    }
}
