using UnityEngine;

namespace UnityStandardAssets.Utility
{
    public partial class WaypointCircuit : MonoBehaviour
    {
        public partial struct RoutePoint
        {
            /// <summary>
            /// Stores the point and direction exactly as given; the direction is not normalized.
            /// </summary>
            public RoutePoint(Vector3 position, Vector3 direction)
            {
                this.position = position;
                this.direction = direction;
            }
        }
    }
}
