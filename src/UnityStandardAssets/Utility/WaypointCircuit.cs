/*
 * A route point on a waypoint circuit, holding a position and a direction that the constructor
 * sets together.
 */
using UnityEngine;

namespace UnityStandardAssets.Utility
{
    public partial class WaypointCircuit : MonoBehaviour
    {
        public partial struct RoutePoint
        {
            public Vector3 position;
            public Vector3 direction;

            public RoutePoint(Vector3 position, Vector3 direction)
            {
                this.position = position;
                this.direction = direction;
            }
        }
    }
}
