/*
 * Abstract read-only date held as separate day, month and year numbers, plus an IsComplete flag
 * whose meaning each subclass defines.
 */
using UnityEngine;

namespace SolteLor
{
	#region Implementation

	public abstract class MCSDateImpl
	{
		public abstract bool IsComplete { get; }
		public abstract int Day { get; }
		public abstract int Month { get; }
		public abstract int Year { get; }
	}

	#endregion
}
