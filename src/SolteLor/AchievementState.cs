/*
 * Lists three achievement states numbered 0 to 2.
 */
namespace SolteLor
{
    public enum AchievementState
    {
        STATE_UNLOCKED = 0,
        STATE_REVEALED = 1,
        STATE_HIDDEN = 2,
    }
}
