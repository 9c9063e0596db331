/*
 * Adds to the partial class a Vector3 array field, droneHierarchyScale, left null.
 */
using UnityEngine;

namespace UI
{
	public partial class DronController
	{
		private Vector3[] droneHierarchyScale;
	}
}
