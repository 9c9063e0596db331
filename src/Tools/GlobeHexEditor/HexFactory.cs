/*
 * Turns hex grid coordinates into globe-space geometry. Each hex centre comes from
 * HexCoordinatesHelper, its corners are rotations of one start vector about the z axis, and the
 * results are projected onto a sphere of the globe radius. Initialize must be called before any
 * other member, since it sets the radii every method reads. AddHexMesh and AddOutlinePart append
 * filled hexes and per-edge outline quads to a shared MeshData, offsetting triangle indices by the
 * vertices already present, while CreateHexOutline and CreateHex build standalone meshes and hex
 * GameObjects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Tools.GlobeHexEditor {
    public class HexFactory {
        private Material _outlineMesh;
        private Material _hexMaterial;

        private float _innerHexRadius;
        private float _globeRadius;
        private float _hexRadius;
        private Transform _parent;
        private bool _isFlat;
        
        /// <summary>
        /// Radial scale step per draw priority point; see GetOutlineVertices.
        /// </summary>
        private readonly float PriorityHeightOffset = 0.0001f;
        /// <summary>
        /// Fan of four triangles from corner 0 that fills the six-corner polygon.
        /// </summary>
        private readonly int[] _hexBodyTriangles = {
            0, 1, 2, 0, 2, 3, 0, 3, 4, 0, 4, 5
        };

        public void Initialize(float globeRadius, float hexRadius, Transform parent = null, Material hexMaterial = null, bool isFlat = false) {
            _isFlat = isFlat;

            _parent = parent;
            _hexMaterial = hexMaterial;
            _hexRadius = hexRadius;
            // Centre-to-edge distance: cos 30° × 0.45 ≈ 0.39 for the radius GlobeGridGenerator
            // passes.
            _innerHexRadius = Mathf.Cos(Mathf.Deg2Rad * 30.0f) * _hexRadius;
            _globeRadius = globeRadius;
        }

        /// <summary>
        /// Returns a corner of the hex at a grid position, already projected onto the globe; the
        /// index only sets a 60° rotation step, so i and i + 6 give the same corner.
        /// </summary>
        public Vector3 GetHexPoint(int index, Vector2Int position)
        {
           
            Vector3 center = HexCoordinatesHelper.GetPosition(position, _hexRadius, _innerHexRadius);
            return GetHexPoint(index, center);
        }

        /// <summary>
        /// Appends six corners and six copies of the colour, then four fan triangles. Their indices
        /// are shifted by the vertex count before the add, so many hexes can share one MeshData.
        /// </summary>
        public void AddHexMesh(MeshData meshData, Vector2Int position, Color color)
        {
            Vector3 center = HexCoordinatesHelper.GetPosition(position, _hexRadius, _innerHexRadius);
            int vertexCountBeforeAdd = meshData.Verticies.Count;
            for (int i = 0; i < 6; i++)
            {
                meshData.Verticies.Add(GetHexPoint(i, center));
                meshData.Colors.Add(color);
            }
            AddTriangle(meshData.Triangles, vertexCountBeforeAdd, 0, 1, 2);
            AddTriangle(meshData.Triangles, vertexCountBeforeAdd, 0, 2, 3);
            AddTriangle(meshData.Triangles, vertexCountBeforeAdd, 0, 3, 4);
            AddTriangle(meshData.Triangles, vertexCountBeforeAdd, 0, 4, 5);
        }

        private void AddTriangle(List<int> triangles,int startIndex, int a, int b, int c)
        {
            triangles.Add(startIndex + a);
            triangles.Add(startIndex + b);
            triangles.Add(startIndex + c);
        }

        /// <summary>
        /// Runs after the four outline vertices are appended, so Verticies.Count - 4 is the vertex
        /// count before them; Resize is given that count and Vector2.zero to align the UV list
        /// before the four new UVs. U spans this edge's sixth of the texture, so edge 2 gets 2/6 to
        /// 3/6, with v 0 on the first pair of vertices and 1 on the second.
        /// </summary>
        private static void AddOutlineUvs(MeshData meshData, HexOutlineMeshData outline)
        {
            Assets.Scripts.Common.Utils.Resize(meshData.Uv, meshData.Verticies.Count - 4, Vector2.zero);
            float left = outline.EdgeIndex / 6f;
            float right = (outline.EdgeIndex + 1) / 6f;
            meshData.Uv.Add(new Vector2(left, 0f));
            meshData.Uv.Add(new Vector2(right, 0f));
            meshData.Uv.Add(new Vector2(left, 1f));
            meshData.Uv.Add(new Vector2(right, 1f));
        }

        /// <summary>
        /// Appends one quad for a single edge outline, joining the four vertices from
        /// GetOutlineVertices with triangles (3,2,0) and (0,1,3). Vertices must be added before
        /// AddOutlineUvs, which derives its padding from the new vertex count.
        /// </summary>
        public void AddOutlinePart(MeshData meshData, Vector2Int position, HexOutlineMeshData outline)
        {
            int vertexCountBeforeAdd = meshData.Verticies.Count;
            List<Vector3> points = GetOutlineVertices(outline.EdgeIndex, position, outline.Width, outline.DrawPriority);
            meshData.Verticies.AddRange(points);
            AddColors(meshData, outline.Color, 4);
            AddTriangle(meshData.Triangles, vertexCountBeforeAdd, 3, 2, 0);
            AddTriangle(meshData.Triangles, vertexCountBeforeAdd, 0, 1, 3);
            AddOutlineUvs(meshData, outline);
        }

        private void AddColors(MeshData meshData, Color color, int count)
        {
            for (int i = 0; i < count; i++)
            {
                meshData.Colors.Add(color);
            }
        }

        /// <summary>
        /// Edge e runs between corners e − 1 and e, with edge 0 wrapping to corners 5 and 0. The
        /// start vector sits 30° before up, so corner i lies 30° + 60°·i from up. The inset copy is
        /// scaled by (1 − width): at width 0.1 it is 0.45 × 0.9 = 0.405 from the centre, 0.045 in
        /// from the corner.
        /// </summary>
        private List<Vector3> GetOutlineVertices(int edgeIndex, Vector2Int hexPosition, float outlineWidth, int priority)
        {
            List<Vector3> points = new List<Vector3>();
            Vector3 hexPoint = HexCoordinatesHelper.GetPosition(hexPosition, _hexRadius, _innerHexRadius);
            int firstPointIndex = edgeIndex == 0 ? 6 : edgeIndex;
            int secondPointIndex = edgeIndex;
            firstPointIndex--;
            Vector3 firstPoint = Quaternion.AngleAxis(-30, Vector3.forward) * Vector3.up * _hexRadius;
            Vector3 insideFirstPoint = firstPoint * (1f - outlineWidth);
            Vector3 hexLocalPointFirstFirst = GetHexLocalPoint(firstPointIndex, hexPoint, insideFirstPoint);
            Vector3 hexLocalPointSecondFirst = GetHexLocalPoint(secondPointIndex, hexPoint, insideFirstPoint);
            Vector3 hexLocalPointFirstIn = GetHexLocalPoint(firstPointIndex, hexPoint, firstPoint);
            Vector3 hexLocalPointSecondIn = GetHexLocalPoint(secondPointIndex, hexPoint, firstPoint);
            // With a positive width the two corners come first and each inset point is turned onto
            // one of its corner's edges. Otherwise the inset points come first: at zero width they
            // coincide with the corners, and a negative width puts them beyond the corners.
            bool isDrawOuterOutline = outlineWidth > 0f;
            if (isDrawOuterOutline)
            {
                points.Add(hexLocalPointFirstIn);
                points.Add(hexLocalPointSecondIn);
                points.Add(ProjectOnEdgeOutlinePoint(true, hexLocalPointFirstIn, hexLocalPointFirstFirst));
                points.Add(ProjectOnEdgeOutlinePoint(false, hexLocalPointSecondIn, hexLocalPointSecondFirst));    
            }
            else
            {
                points.Add(hexLocalPointFirstFirst);
                points.Add(hexLocalPointSecondFirst);
                points.Add(hexLocalPointFirstIn);
                points.Add(hexLocalPointSecondIn);
            }
            // Scales the projected points away from the origin by 0.01% per priority point, for
            // example ×1.0005 at priority 5, so higher priorities sit slightly further out.
            float outlineHeightCorrection = 1 + PriorityHeightOffset * priority;
            for (int i = 0; i < points.Count; i++)
            {
                points[i] = HexCoordinatesHelper.ProjectToGlobe(points[i], _globeRadius) * outlineHeightCorrection;
            }

            return points;
        }

        /// <summary>
        /// Rotates the start vector by 60° + 60°·i about the z axis and offsets it by the hex
        /// centre, in the plane before projection.
        /// </summary>
        private Vector3 GetHexLocalPoint(int i, Vector3 startPosition, Vector3 firstPoint)
        {
            float offset = 60f * i + 30;
            Vector3 newPoint = startPosition + Quaternion.AngleAxis(30 + offset, Vector3.forward) * firstPoint;
            return newPoint;
        }
        
        /// <summary>
        /// Body corners start 30° after up, so corner i lies 90° + 60°·i from up. These are the
        /// same six corners as in GetOutlineVertices, with body index i matching outline index i +
        /// 1.
        /// </summary>
        private Vector3 GetHexPoint(int i, Vector3 startPosition)
        {
            Vector3 firstPoint = Quaternion.AngleAxis(30, Vector3.forward) * Vector3.up * _hexRadius;
            return GetHexPoint(i, startPosition, firstPoint);
        }
        
        private Vector3 GetHexPoint(int i, Vector3 startPosition, Vector3 firstPoint) {
            Vector3 newPoint = GetHexLocalPoint(i, startPosition, firstPoint);
            return HexCoordinatesHelper.ProjectToGlobe(newPoint, _globeRadius);
        }

        /// <summary>
        /// The corner-to-centre line bisects the 120° corner, so turning the inset vector by ±60°
        /// about the corner lays it along one of the corner's two edges, still width × radius long.
        /// </summary>
        private Vector3 ProjectOnEdgeOutlinePoint(bool isLeftEdge, Vector3 hexPoint, Vector3 outlinePoint)
        {
            float angle = isLeftEdge ? 60f : -60f;
            Vector3 pointOnEdge = Quaternion.AngleAxis(angle, Vector3.forward) *  (outlinePoint - hexPoint) + hexPoint;
            return pointOnEdge;
        }

        /// <summary>
        /// Builds a standalone ring mesh for one hex: vertices 0–5 are corners scaled by (1 −
        /// outlineRadius), vertices 6–11 are the full corners, and each pair of triangles bridges
        /// one inner segment to its outer segment. Both rings are projected onto the globe, and the
        /// caller owns the returned Mesh.
        /// </summary>
        public Mesh CreateHexOutline(int x, int y, float outlineRadius) {
            Vector3 startPosition = HexCoordinatesHelper.GetPosition(x, y, _hexRadius, _innerHexRadius);
            List<Vector3> vert = new List<Vector3>();
            Vector3 firstPoint = Quaternion.AngleAxis(30, Vector3.forward) * Vector3.up * _hexRadius;
            Vector3 firstPointOuter = firstPoint * (1f - outlineRadius);
            for (int i = 0; i < 6; i++) {
                Vector3 inner = GetHexPoint(i, startPosition, firstPointOuter);

                vert.Add(inner);
            }

            Vector3 firstPointInner = firstPoint;
            for (int i = 0; i < 6; i++) {
                Vector3 outer = GetHexPoint(i, startPosition, firstPointInner);
                vert.Add(outer);
            }

            Mesh mesh = new Mesh();
            mesh.vertices = vert.ToArray();
            mesh.triangles = new[] {
                0, 6, 7,
                0, 7, 1,
                1, 7, 8,
                1, 8, 2,
                2, 8, 9,
                2, 9, 3,
                3, 9, 10,
                3, 10, 4,
                4, 10, 11,
                4, 11, 5,
                5, 11, 6,
                5, 6, 0
            };


            mesh.RecalculateBounds();
            mesh.RecalculateNormals();
            return mesh;
        }

        /// <summary>
        /// Creates a GameObject for one editor hex at grid (x, y) and initialises its
        /// GlobeEditorHex component with the id and coordinates.
        /// </summary>
        public GlobeEditorHex CreateHex(int id, int x, int y)
        {
            Vector3 startPoint = HexCoordinatesHelper.GetPosition(x, y, _hexRadius, _innerHexRadius);
            GameObject hexGameObj = CreateHexMesh(startPoint);
            GlobeEditorHex hex = hexGameObj.AddComponent<GlobeEditorHex>();
            hex.Initialize(id, x, y);
            return hex;
        }

        /// <summary>
        /// Shrinks the hex by outlineRadius, 5% by default, so neighbouring hexes leave a gap
        /// between them. It projects the hex onto the globe unless the factory is flat, and parents
        /// the object under _parent with its local placement kept.
        /// </summary>
        private GameObject CreateHexMesh(Vector3 startPoint, float outlineRadius = 0.05f)
        {
            Mesh hexMesh = new Mesh();
            List<Vector3> vert = new List<Vector3>();
            Vector3 firstPoint = Quaternion.AngleAxis(30, Vector3.forward) * Vector3.up * _hexRadius;
            Vector3 firstPointOuter = firstPoint * (1f - outlineRadius);
            for (int i = 0; i < 6; i++)
            {
                float offset = 60f * i + 30;
                Vector3 inner = startPoint + Quaternion.AngleAxis(30 + offset, Vector3.forward) * firstPointOuter;
                if (!_isFlat)
                {
                    inner = HexCoordinatesHelper.ProjectToGlobe(inner, _globeRadius);
                }
                vert.Add(inner);
            }

            hexMesh.vertices = vert.ToArray();
            hexMesh.triangles = _hexBodyTriangles;

            hexMesh.RecalculateBounds();
            hexMesh.RecalculateNormals();
            
            GameObject go = new GameObject();
            MeshFilter mf = go.AddComponent<MeshFilter>();
            mf.mesh = hexMesh;

            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            // Each hex gets its own material copy, so changing one hex's material leaves the
            // others and the source asset untouched.
            mr.material = Object.Instantiate(_hexMaterial);
            go.AddComponent<MeshCollider>();

            go.transform.SetParent(_parent, false);
            return go;
        }
    }
}
