// Stand-in for the engine's UnityEngine.AvatarIKHint.
namespace UnityEngine
{
    public enum AvatarIKHint
    {
        LeftKnee = 0,
        RightKnee = 1,
        LeftElbow = 2,
        RightElbow = 3
    }
}
