// Stand-in for the engine's UnityEngine.Physics: keeps its settings; no world is simulated, but rays test the enabled
// colliders (spheres, boxes and capsules; other kinds are not hit) on the mask's layers, nearest first within the
// distance, and while the host's tap lasts they hit the tapped collider first.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Physics
    {
        private const int DefaultRaycastLayers = ~(1 << 2);

        private static readonly bool[,] s_ignored = new bool[32, 32];

        public static int defaultSolverIterations { get; set; } = 6;

        public static void IgnoreLayerCollision(int layer1, int layer2)
        {
            IgnoreLayerCollision(layer1, layer2, true);
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            s_ignored[layer1, layer2] = ignore;
            s_ignored[layer2, layer1] = ignore;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) { RaycastHit hitInfo; return Raycast(new Ray(origin, direction), out hitInfo, maxDistance); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { return First(Hits(new Ray(origin, direction), maxDistance, layerMask), out hitInfo); }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, Mathf.Infinity); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return First(Hits(ray, maxDistance, DefaultRaycastLayers), out hitInfo); }
        /// <summary>
        /// The hits come back sorted nearest first here, after any tapped collider, while Unity
        /// does not promise any order for RaycastAll.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) { return Hits(ray, maxDistance, layerMask).ToArray(); }
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance) { return RaycastNonAlloc(ray, results, maxDistance, DefaultRaycastLayers); }
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = Hits(ray, maxDistance, layerMask);
            int count = Mathf.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, count);
            return count;
        }
        /// <summary>
        /// This always reports no hits and leaves the results untouched, unlike Unity, which sweeps
        /// a sphere along the ray.
        /// </summary>
        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance, int layerMask) { return 0; }

        private static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
            return hits.Count > 0;
        }

        // The ray's hits: the tapped collider (on a layer of the mask) at its object's position while the host's tap lasts,
        // then each enabled collider of an active object on a layer of the mask that the ray enters within the distance
        // (not one the ray starts in), nearest first.
        private static List<RaycastHit> Hits(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            Collider tapped = Input.TappedCollider;
            if (tapped != null && (layerMask & (1 << tapped.gameObject.layer)) != 0)
            {
                Vector3 point = tapped.transform.position;
                hits.Add(new RaycastHit { collider = tapped, point = point, normal = -ray.direction, distance = Vector3.Distance(ray.origin, point) });
            }
            var crossed = new List<RaycastHit>();
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                float distance;
                Vector3 normal;
                if (collider != tapped && collider.enabled && (layerMask & (1 << collider.gameObject.layer)) != 0
                    && Enters(collider, ray, out distance, out normal) && distance <= maxDistance)
                {
                    crossed.Add(new RaycastHit { collider = collider, point = ray.origin + ray.direction * distance, normal = normal, distance = distance });
                }
            }
            crossed.Sort((a, b) => a.distance.CompareTo(b.distance));
            hits.AddRange(crossed);
            return hits;
        }

        private static bool Enters(Collider collider, Ray ray, out float distance, out Vector3 normal)
        {
            Transform transform = collider.transform;
            Vector3 scale = transform.lossyScale;
            scale = new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
            var sphere = collider as SphereCollider;
            if (sphere != null)
            {
                Vector3 center = transform.TransformPoint(sphere.center);
                return Capsule(ray, center, center, sphere.radius * Mathf.Max(scale.x, Mathf.Max(scale.y, scale.z)), out distance, out normal);
            }
            var capsule = collider as CapsuleCollider;
            if (capsule != null)
            {
                // The axis's segment between the caps' centres, the radius scaled by the larger of the other two axes.
                int axis = capsule.direction;
                float radius = capsule.radius * Mathf.Max(scale[(axis + 1) % 3], scale[(axis + 2) % 3]);
                Vector3 offset = Vector3.zero;
                offset[axis] = Mathf.Max(0f, capsule.height * 0.5f * scale[axis] - radius) / Mathf.Max(scale[axis], 1e-6f);
                return Capsule(ray, transform.TransformPoint(capsule.center + offset), transform.TransformPoint(capsule.center - offset), radius, out distance, out normal);
            }
            var box = collider as BoxCollider;
            if (box != null)
            {
                return Box(ray, transform, box.center, box.size, out distance, out normal);
            }
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }

        // A box in its object's space: the ray's entry through the slabs of its three axes.
        private static bool Box(Ray ray, Transform transform, Vector3 center, Vector3 size, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 origin = transform.InverseTransformPoint(ray.origin);
            Vector3 direction = transform.InverseTransformPoint(ray.origin + ray.direction) - origin;
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            int face = -1;
            for (int i = 0; i < 3; i++)
            {
                float min = center[i] - size[i] * 0.5f;
                float max = center[i] + size[i] * 0.5f;
                if (Mathf.Abs(direction[i]) < 1e-8f)
                {
                    if (origin[i] < min || origin[i] > max)
                    {
                        return false;
                    }
                    continue;
                }
                float near = (min - origin[i]) / direction[i];
                float far = (max - origin[i]) / direction[i];
                if (near > far)
                {
                    float swap = near;
                    near = far;
                    far = swap;
                }
                if (near > enter)
                {
                    enter = near;
                    face = i;
                }
                exit = Mathf.Min(exit, far);
            }
            if (face < 0 || enter > exit || enter < 0f)
            {
                return false;
            }
            Vector3 local = Vector3.zero;
            local[face] = -Mathf.Sign(direction[face]);
            distance = enter;
            normal = (transform.rotation * local).normalized;
            return true;
        }

        // A capsule (a sphere when both ends are one point): the nearest entry into its side or its two caps.
        private static bool Capsule(Ray ray, Vector3 a, Vector3 b, float radius, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 direction = ray.direction;
            Vector3 axis = b - a;
            float length = axis.magnitude;
            Vector3 along = length > 1e-6f ? axis / length : Vector3.zero;
            // A ray that starts inside does not hit it.
            float onAxis = Mathf.Clamp(Vector3.Dot(ray.origin - a, along), 0f, length);
            if ((ray.origin - (a + along * onAxis)).sqrMagnitude <= radius * radius)
            {
                return false;
            }
            float best = float.PositiveInfinity;
            if (length > 1e-6f)
            {
                // The side: the ray's part across the axis against the infinite cylinder, within the segment.
                Vector3 d = direction - along * Vector3.Dot(direction, along);
                Vector3 m = (ray.origin - a) - along * Vector3.Dot(ray.origin - a, along);
                float qa = Vector3.Dot(d, d);
                float qb = 2f * Vector3.Dot(d, m);
                float qc = Vector3.Dot(m, m) - radius * radius;
                float discriminant = qb * qb - 4f * qa * qc;
                if (qa > 1e-12f && discriminant >= 0f)
                {
                    float t = (-qb - Mathf.Sqrt(discriminant)) / (2f * qa);
                    float at = Vector3.Dot(ray.origin + ray.direction * t - a, along);
                    if (t >= 0f && at >= 0f && at <= length)
                    {
                        best = t;
                    }
                }
            }
            foreach (Vector3 end in new[] { a, b })
            {
                Vector3 m = ray.origin - end;
                float qb = Vector3.Dot(m, direction);
                float qc = Vector3.Dot(m, m) - radius * radius;
                float discriminant = qb * qb - qc;
                if (discriminant >= 0f)
                {
                    float t = -qb - Mathf.Sqrt(discriminant);
                    if (t >= 0f && t < best)
                    {
                        best = t;
                    }
                }
            }
            if (float.IsPositiveInfinity(best))
            {
                return false;
            }
            distance = best;
            Vector3 point = ray.origin + ray.direction * best;
            float pointOnAxis = Mathf.Clamp(Vector3.Dot(point - a, along), 0f, length);
            normal = (point - (a + along * pointOnAxis)).normalized;
            return true;
        }
    }
}
