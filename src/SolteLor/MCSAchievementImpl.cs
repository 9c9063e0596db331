/*
 * Abstract read-only contract for one achievement's data, which platform subclasses supply; it
 * declares only getters, so nothing reached through it can change an achievement.
 */
using UnityEngine;

namespace SolteLor
{
	#region Implementation

	public abstract class MCSAchievementImpl
	{
		public abstract string AchievementId { get; }
		public abstract double CompletionPercent { get; }
		public abstract int CurrentSteps { get; }
		public abstract string Description { get; }
		public abstract bool IsIncremental { get; }
		public abstract string Name { get; }
		public abstract AchievementState State { get; }
		public abstract int TotalSteps { get; }
	}

	#endregion
}
