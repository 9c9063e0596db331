// Stand-in for the engine's UnityEngine.GeometryUtility.
namespace UnityEngine
{
    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            return CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
        }

        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
        {
            Plane[] planes = new Plane[6];
            CalculateFrustumPlanes(worldToProjectionMatrix, planes);
            return planes;
        }

        // Order as the engine gives them: left, right, bottom, top, near, far.
        public static void CalculateFrustumPlanes(Matrix4x4 m, Plane[] planes)
        {
            // The array is not checked here: a longer one keeps its extra items and a shorter one
            // throws when indexed, while the engine throws ArgumentException for any length but
            // six.
            Vector4 r0 = m.GetRow(0);
            Vector4 r1 = m.GetRow(1);
            Vector4 r2 = m.GetRow(2);
            Vector4 r3 = m.GetRow(3);
            planes[0] = MakePlane(r3 + r0);
            planes[1] = MakePlane(r3 - r0);
            planes[2] = MakePlane(r3 + r1);
            planes[3] = MakePlane(r3 - r1);
            planes[4] = MakePlane(r3 + r2);
            planes[5] = MakePlane(r3 - r2);
        }

        private static Plane MakePlane(Vector4 v)
        {
            Vector3 n = new Vector3(v.x, v.y, v.z);
            float len = n.magnitude;
            Plane p = new Plane();
            p.normal = n / len;
            p.distance = v.w / len;
            return p;
        }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 center = bounds.center;
            Vector3 extents = bounds.extents;
            for (int i = 0; i < planes.Length; i++)
            {
                Vector3 n = planes[i].normal;
                float r = extents.x * Mathf.Abs(n.x) + extents.y * Mathf.Abs(n.y) + extents.z * Mathf.Abs(n.z);
                if (Vector3.Dot(n, center) + planes[i].distance + r < 0f) return false;
            }
            return true;
        }
    }
}
