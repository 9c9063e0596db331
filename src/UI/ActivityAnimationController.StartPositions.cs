/*
 * Gives the partial class a list of Vector3 start positions, created empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
	public partial class ActivityAnimationController
	{
		private readonly List<Vector3> _startTransformPosition = new List<Vector3>();
	}
}
