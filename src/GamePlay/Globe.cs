/*
 * Keeps the prefab for each point type, the base point and the list of globe points, and measures
 * great-circle distance from the base to a point.
 */
using static ServerData.GlobePoints;
using System.Collections.Generic;
using UI.Screens.BaseMission;
using UnityEngine;

namespace GamePlay
{
    public class Globe : MonoBehaviour
    {
        [System.Serializable]
        public class PointItem
        {
            public TypeE Type;
            public GameObject PointPrefab;
        }

        public const float GLOBE_RADIUS = 4774f;

        public List<PointItem> PointPrefabs;
        [HideInInspector]
        public GlobePoint Base;
        [HideInInspector]
        public List<GlobePointData> GlobePoints;

        [System.Serializable]
        public class GlobePointData
        {
            public GlobePoint Point;
            /// <summary>
            /// Defaults to -1.
            /// </summary>
            public int Index = -1;
        }

        public float GetDistance(GlobePoint point)
        {
            if (Base != null)
            {
                var baseRotation = Base.transform.rotation;
                var pointRotation = point.transform.rotation;
                // Arc length is the angle in radians times the radius, truncated to an int; at 90°
                // that is 1.5708 × 4774 ≈ 7498.8, giving 7498.
                return (int)(Mathf.Deg2Rad * Vector3.Angle(baseRotation * Vector3.forward, pointRotation * Vector3.forward) * GLOBE_RADIUS);
            }

            // Without a base, the distance is 0.
            return 0f;
        }
    }
}
