// Stand-in for the engine's UnityEngine.Physics: keeps its settings; no world is simulated, so rays hit only the collider
// the host's tap is on.
namespace UnityEngine
{
    public class Physics
    {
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
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) { RaycastHit hitInfo; return Hit(new Ray(origin, direction), -1, out hitInfo); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Hit(new Ray(origin, direction), layerMask, out hitInfo); }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Hit(ray, -1, out hitInfo); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Hit(ray, -1, out hitInfo); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) { RaycastHit hit; return Hit(ray, layerMask, out hit) ? new[] { hit } : new RaycastHit[0]; }
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance) { return RaycastNonAlloc(ray, results, maxDistance, -1); }
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask) { RaycastHit hit; if (results.Length == 0 || !Hit(ray, layerMask, out hit)) return 0; results[0] = hit; return 1; }
        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance, int layerMask) { return 0; }

        // A ray while the host's tap lasts hits the tapped collider (on a layer of the mask) at its object's position.
        private static bool Hit(Ray ray, int layerMask, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            Collider collider = Input.TappedCollider;
            if (collider == null || (layerMask & (1 << collider.gameObject.layer)) == 0)
            {
                return false;
            }
            Vector3 point = collider.transform.position;
            hitInfo = new RaycastHit { collider = collider, point = point, normal = -ray.direction, distance = Vector3.Distance(ray.origin, point) };
            return true;
        }
    }
}
