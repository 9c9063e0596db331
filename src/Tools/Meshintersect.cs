/*
 * Finds where a ray hits rendered mesh geometry, testing triangles directly rather than relying on
 * colliders. GetSurfacePoint casts one ray against every Renderer under a root. For each renderer,
 * the Renderer overload rejects it by bounds, moves the mesh vertices into world space and passes
 * them to the MeshInfo overload. That overload tests every triangle and returns the nearest hit.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Tools
{
    public class MeshInfo
    {
        public MeshInfo(List<int> triangles, List<Vector3> vertices)
        {
            Triangles = triangles;
            Vertices = vertices;
        }

        public List<int> Triangles { get; private set; }
        public List<Vector3> Vertices { get; private set; }
    }

    public class IntersectionInfo
    {
        public IntersectionInfo(Vector3 point, bool intersected)
        {
            Point = point;
            Intersected = intersected;
        }

        public Vector3 Point { get; private set; }
        public bool Intersected { get; private set; }
    }

    public static class MeshIntersect
    {
        public const string GEOMETRY_ROOT_TAG = "GeometryRoot";

        public static bool GetSurfacePoint(ref Vector3 position, GameObject root, Vector3 direction)
        {
            // Includes inactive children as well as the root's own renderers, since
            // GetComponentsInChildren also returns components on the root.
            List<Renderer> renderers = root.GetComponentsInChildren<Renderer>().ToList();
            Vector3 startPosition = position;
            Vector3 currentPositoin = position;

            // Negative means no hit yet; the first hit always replaces it.
            float distance = -1;
            renderers.ForEach(renderer =>
            {
                var result = RayIntersectMesh(new Ray(startPosition, direction), renderer as Renderer);
                if (result.Intersected)
                {
                    if (distance < 0 || distance > Vector3.Distance(startPosition, result.Point))
                    {
                        // Only y is taken from the hit, and x and z stay at the start. For
                        // example, start (2,10,3) with a downward hit at (2,4,3) yields (2,4,3) at
                        // distance 6.
                        currentPositoin.y = result.Point.y;
                        distance = Vector3.Distance(startPosition, currentPositoin);
                    }
                }
            });

            position = currentPositoin;

            // A hit exactly at the start leaves distance 0, so it reports false even though
            // position was updated.
            return distance > 0;
        }

        public static IntersectionInfo RayIntersectMesh(Ray ray, Renderer renderer)
        {
            MeshFilter filter = renderer.GetComponent<MeshFilter>();

            // The bounds test is a cheap early reject before copying and transforming every
            // vertex.
            if (renderer.bounds.IntersectRay(ray) && filter != null)
            {
                Matrix4x4 matrix = renderer.transform.localToWorldMatrix;

                List<int> triangles = filter.sharedMesh.triangles.ToList();
                List<Vector3> vertices = filter.sharedMesh.vertices.ToList();

                // Vertices are in mesh-local space, while the ray is in world space, so each
                // vertex is mapped through the renderer's localToWorldMatrix.
                vertices = vertices.Select(vertex => matrix.MultiplyPoint(vertex)).ToList();

                return RayIntersectMesh(ray, new MeshInfo(triangles, vertices));
            }

            return new IntersectionInfo(Vector3.zero, false);
        }

        public static IntersectionInfo RayIntersectMesh(Ray ray, MeshInfo meshInfo)
        {
            Vector3 point = Vector3.zero;
            bool intersected = false;
            float distance = -1;

            List<Vector3> vertices = meshInfo.Vertices;
            List<int> triangles = meshInfo.Triangles;

            // Triangles holds three vertex indices per face, so the loop steps by 3.
            for (int index = 0; index < triangles.Count; index += 3)
            {
                Vector3 a = vertices[triangles[index]];
                Vector3 b = vertices[triangles[index + 1]];
                Vector3 c = vertices[triangles[index + 2]];

                Vector3 ab = b - a;
                Vector3 ac = c - a;

                Vector3 normal = Vector3.Normalize(Vector3.Cross(ab, ac));
                float dn = Vector3.Dot(ray.direction, normal);

                Vector3 v = a - ray.origin;
                // This gives the ray parameter where the ray meets the triangle's plane: t =
                // n·(a−origin) / (direction·n).
                float t = Vector3.Dot(normal, v) / dn;

                // A negative t means the plane lies behind the ray origin.
                if (t < 0)
                {
                    continue;
                }

                Vector3 p = ray.origin + t * ray.direction;
                Vector3 vp = p - a;

                float dd = Vector3.Dot(ab, ab);
                float ee = Vector3.Dot(ac, ac);
                float de = Vector3.Dot(ab, ac);
                float vpd = Vector3.Dot(vp, ab);
                float vpe = Vector3.Dot(vp, ac);

                // Solves vp = b1·ab + b2·ac as a 2×2 system in dot products; inv is one over its
                // determinant.
                float inv = 1 / (dd * ee - Mathf.Pow(de, 2));

                float b1 = inv * (ee * vpd - de * vpe);
                float b2 = inv * (dd * vpe - de * vpd);
                float b3 = 1 - b1 - b2;

                // All three weights are non-negative only inside the triangle or on its edges.
                // With a=(0,0,0), b=(1,0,0), c=(0,1,0) and p=(0.25,0.25,0), the weights are
                // b1=0.25, b2=0.25 and b3=0.5, so p counts as inside.
                if (b1 >= 0 && b2 >= 0 && b3 >= 0)
                {
                    // Only the hit closest to the ray origin is kept across all triangles.
                    if (distance < 0 || Vector3.Distance(ray.origin, p) < distance)
                    {
                        point = p;
                        intersected = true;
                        distance = Vector3.Distance(ray.origin, p);
                    }
                }
            }

            return new IntersectionInfo(point, intersected);
        }
    }
}
