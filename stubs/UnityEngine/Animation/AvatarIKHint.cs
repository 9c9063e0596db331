// Stand-in for the engine's UnityEngine.AvatarIKHint.
namespace UnityEngine
{
    public enum AvatarIKHint
    {
        LeftElbow = 2
    }
}
