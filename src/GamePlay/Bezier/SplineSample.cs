using System;
using UnityEngine;

namespace GamePlay.Bezier
{
	/// <summary>
	/// A sampled point on a spline, with its place on the curve.
	/// </summary>
	[Serializable]
	public struct SplineSample
	{
		public Vector3 Point { get; set; }

		/// <summary>
		/// Place of the sample on the spline, from 0 to 1.
		/// </summary>
		public float Time { get; set; }

		/// <summary>
		/// Length of the spline from its start to the sample.
		/// </summary>
		public float Distance { get; set; }
	}
}
