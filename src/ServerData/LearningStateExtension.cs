
/*
 * Treats both Blocked and Announced technology learning states as blocked; every other state
 * counts as not blocked.
 */
namespace ServerData
{
    public static class LearningStateExtension
	{
		public static bool IsBlocked(this Technology.LearningStateE state)
		{
			return state == Technology.LearningStateE.Blocked || state == Technology.LearningStateE.Announced;
		}
	}
}
