// Stand-in for the engine's UnityEngine.AvatarIKGoal.
namespace UnityEngine
{
    public enum AvatarIKGoal
    {
        LeftHand = 2
    }
}
