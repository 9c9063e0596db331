/*
 * Holds the shared origin that CompressedVector encodes positions against. Calculate sets it to
 * the average position of the given map points, Update sets it directly, and both log the new
 * value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GamePlay.Sync
{
    public static class WorldCenter
    {
        public static Vector3 Position { get; private set; }

        public static void Calculate(List<MapPoint> mapPoints) {
            Position = Vector3.zero;
            foreach (var mapPoint in mapPoints) {
                Position += mapPoint.transform.position;
            }

            Position /= mapPoints.Count;
            Debug.Log("Center point of the fight " + Position);
        }

        public static void Update(Vector3 value) {
            Position = value;
            Debug.Log("Center point of the fight " + Position);
        }
    }
}
