using UnityEngine;

namespace UnityStandardAssets.Utility
{
	public partial class WaypointCircuit : MonoBehaviour
	{
		public partial struct RoutePoint
		{
			public RoutePoint(Vector3 position, Vector3 direction)
			{
				this.position = position;
				this.direction = direction;
			}
		}
	}
}
