using System;
using UnityEngine;

namespace GamePlay.Bezier
{
	[Serializable]
	public struct SplineSample
	{
		public Vector3 Point { get; set; }
	}
}
