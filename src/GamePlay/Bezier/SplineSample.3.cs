using UnityEngine;

namespace GamePlay.Bezier
{
	/// <summary>
	/// A sampled point on a spline; only the position is stored.
	/// </summary>
	public struct SplineSample
	{
		public Vector3 Point { get; set; }
	}
}
