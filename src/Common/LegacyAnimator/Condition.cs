/*
 * Serializable record tying a Key and Threshold to a comparison Mode; ModeE numbers each
 * comparison explicitly, leaving 5 unused.
 */
using UnityEngine;
#pragma warning disable 0414

namespace Common.LegacyAnimator
{
	[System.Serializable]
	public class Condition
	{
		public string Key;
		public float Threshold;
		public ModeE Mode;

		public enum ModeE
		{
			If = 1,
			IfNot = 2,

			Greater = 3,
			Less = 4,

			Equals = 6,
			NotEqual = 7,
		}
	}
}
