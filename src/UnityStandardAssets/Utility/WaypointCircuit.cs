using UnityEngine;

namespace UnityStandardAssets.Utility
{
    public partial class WaypointCircuit : MonoBehaviour
    {
        public partial struct RoutePoint
        {
            /// <summary>
            /// Stores the position and direction as given.
            /// </summary>
            public RoutePoint(Vector3 position, Vector3 direction)
            {
                this.position = position;
                this.direction = direction;
            }
        }
    }
}
