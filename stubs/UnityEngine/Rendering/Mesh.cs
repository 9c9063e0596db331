// Stand-in for the engine's UnityEngine.Mesh: keeps its vertex data and combines meshes for real.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private Vector4[] _tangents = new Vector4[0];
        private Vector2[] _uv = new Vector2[0];
        private Vector2[] _uv2 = new Vector2[0];
        private Vector2[] _uv3 = new Vector2[0];
        private Vector2[] _uv4 = new Vector2[0];
        private Color[] _colors = new Color[0];
        private List<int[]> _subMeshes = new List<int[]> { new int[0] };
        private List<MeshTopology> _topologies = new List<MeshTopology> { MeshTopology.Triangles };

        public Mesh()
        {
        }

        /// <summary>
        /// Always true here, unlike Unity, where a mesh imported without Read/Write enabled reports
        /// false and its data cannot be read from script.
        /// </summary>
        public bool isReadable
        {
            get { return true; }
        }

        public int vertexCount
        {
            get { return _vertices.Length; }
        }

        public Bounds bounds { get; set; }

        public Vector3[] vertices
        {
            get { return (Vector3[])_vertices.Clone(); }
            set { _vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])_normals.Clone(); }
            set { _normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Vector4[] tangents
        {
            get { return (Vector4[])_tangents.Clone(); }
            set { _tangents = value != null ? (Vector4[])value.Clone() : new Vector4[0]; }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])_uv.Clone(); }
            set { _uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public Vector2[] uv2
        {
            get { return (Vector2[])_uv2.Clone(); }
            set { _uv2 = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public Color[] colors
        {
            get { return (Color[])_colors.Clone(); }
            set { _colors = value != null ? (Color[])value.Clone() : new Color[0]; }
        }

        public Color32[] colors32
        {
            get
            {
                Color32[] result = new Color32[_colors.Length];
                for (int i = 0; i < _colors.Length; i++) result[i] = _colors[i];
                return result;
            }
            set
            {
                if (value == null)
                {
                    _colors = new Color[0];
                    return;
                }
                _colors = new Color[value.Length];
                for (int i = 0; i < value.Length; i++) _colors[i] = value[i];
            }
        }

        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                for (int i = 0; i < _subMeshes.Count; i++)
                {
                    if (_topologies[i] == MeshTopology.Triangles) all.AddRange(_subMeshes[i]);
                }
                return all.ToArray();
            }
            // No index is checked against vertexCount here, while Unity rejects triangles that
            // reference vertices past the end of the vertex array.
            set
            {
                _subMeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] };
                _topologies = new List<MeshTopology> { MeshTopology.Triangles };
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get { return _subMeshes.Count; }
            set
            {
                while (_subMeshes.Count < value)
                {
                    _subMeshes.Add(new int[0]);
                    _topologies.Add(MeshTopology.Triangles);
                }
                while (_subMeshes.Count > value && _subMeshes.Count > 0)
                {
                    _subMeshes.RemoveAt(_subMeshes.Count - 1);
                    _topologies.RemoveAt(_topologies.Count - 1);
                }
            }
        }

        public void Clear()
        {
            Clear(true);
        }

        /// <summary>
        /// keepVertexLayout is ignored and every attribute array is emptied either way, whereas
        /// Unity keeps the vertex format when it is true.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _tangents = new Vector4[0];
            _uv = new Vector2[0];
            _uv2 = new Vector2[0];
            _uv3 = new Vector2[0];
            _uv4 = new Vector2[0];
            _colors = new Color[0];
            _subMeshes = new List<int[]> { new int[0] };
            _topologies = new List<MeshTopology> { MeshTopology.Triangles };
            bounds = new Bounds();
        }

        /// <summary>
        /// Does nothing here, and in Unity it is only a hint that the mesh will be updated often.
        /// </summary>
        public void MarkDynamic()
        {
        }
        public void SetTriangles(int[] triangles, int submesh)
        {
            SetIndices(triangles, MeshTopology.Triangles, submesh);
        }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds, int baseVertex)
        {
            int[] shifted = new int[triangles.Length];
            for (int i = 0; i < triangles.Length; i++) shifted[i] = triangles[i] + baseVertex;
            SetIndices(shifted, MeshTopology.Triangles, submesh, calculateBounds);
        }

        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds, int baseVertex)
        {
            SetTriangles(triangles.ToArray(), submesh, calculateBounds, baseVertex);
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            SetIndices(indices, topology, submesh, true);
        }

        /// <summary>
        /// A submesh index past the end grows subMeshCount here, whereas Unity rejects it with an
        /// out-of-bounds error and leaves the mesh unchanged.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds)
        {
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            _subMeshes[submesh] = indices != null ? (int[])indices.Clone() : new int[0];
            _topologies[submesh] = topology;
            if (calculateBounds) RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Vector3 min = _vertices[0];
            Vector3 max = _vertices[0];
            for (int i = 1; i < _vertices.Length; i++)
            {
                min = Vector3.Min(min, _vertices[i]);
                max = Vector3.Max(max, _vertices[i]);
            }
            Bounds b = new Bounds();
            b.SetMinMax(min, max);
            bounds = b;
        }

        public void RecalculateNormals()
        {
            Vector3[] normals = new Vector3[_vertices.Length];
            for (int s = 0; s < _subMeshes.Count; s++)
            {
                if (_topologies[s] != MeshTopology.Triangles) continue;
                int[] tris = _subMeshes[s];
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    Vector3 n = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                    normals[a] += n;
                    normals[b] += n;
                    normals[c] += n;
                }
            }
            for (int i = 0; i < normals.Length; i++) normals[i] = normals[i].normalized;
            _normals = normals;
        }

        /// <summary>
        /// Ignores UVs and triangles and takes any unit vector perpendicular to the normal, with w
        /// of 1, whereas Unity derives tangents from the mesh's UVs and normals.
        /// </summary>
        public void RecalculateTangents()
        {
            Vector4[] tangents = new Vector4[_vertices.Length];
            for (int i = 0; i < tangents.Length; i++)
            {
                Vector3 n = i < _normals.Length ? _normals[i] : Vector3.up;
                Vector3 t = Vector3.Cross(n, Mathf.Abs(n.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
                tangents[i] = new Vector4(t.x, t.y, t.z, 1f);
            }
            _tangents = tangents;
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            CombineMeshes(combine, mergeSubMeshes, useMatrices, false);
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices, bool hasLightmapData)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<Vector4> tangents = new List<Vector4>();
            List<Vector2> uv = new List<Vector2>();
            List<Vector2> uv2 = new List<Vector2>();
            List<Color> colors = new List<Color>();
            List<int[]> subMeshes = new List<int[]>();
            List<int> merged = new List<int>();
            bool anyNormals = false, anyTangents = false, anyUv = false, anyUv2 = false, anyColors = false;

            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh == null) continue;
                Mesh m = ci.mesh;
                anyNormals |= m._normals.Length > 0;
                anyTangents |= m._tangents.Length > 0;
                anyUv |= m._uv.Length > 0;
                anyUv2 |= m._uv2.Length > 0 || hasLightmapData;
                anyColors |= m._colors.Length > 0;
            }

            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh == null) continue;
                Mesh m = ci.mesh;
                int offset = vertices.Count;
                Matrix4x4 matrix = useMatrices ? ci.transform : Matrix4x4.identity;
                Matrix4x4 normalMatrix = matrix.inverse.transpose;
                for (int i = 0; i < m._vertices.Length; i++)
                {
                    vertices.Add(matrix.MultiplyPoint3x4(m._vertices[i]));
                    if (anyNormals) normals.Add(i < m._normals.Length ? normalMatrix.MultiplyVector(m._normals[i]).normalized : Vector3.zero);
                    if (anyTangents)
                    {
                        if (i < m._tangents.Length)
                        {
                            Vector4 t = m._tangents[i];
                            Vector3 dir = matrix.MultiplyVector(new Vector3(t.x, t.y, t.z)).normalized;
                            tangents.Add(new Vector4(dir.x, dir.y, dir.z, t.w));
                        }
                        else
                        {
                            tangents.Add(Vector4.zero);
                        }
                    }
                    if (anyUv) uv.Add(i < m._uv.Length ? m._uv[i] : Vector2.zero);
                    if (anyUv2)
                    {
                        Vector2 lm = i < m._uv2.Length ? m._uv2[i] : (i < m._uv.Length ? m._uv[i] : Vector2.zero);
                        if (hasLightmapData)
                        {
                            Vector4 so = ci.lightmapScaleOffset;
                            lm = new Vector2(lm.x * so.x + so.z, lm.y * so.y + so.w);
                        }
                        uv2.Add(lm);
                    }
                    if (anyColors) colors.Add(i < m._colors.Length ? m._colors[i] : Color.white);
                }

                int first = 0;
                int last = m._subMeshes.Count - 1;
                if (ci.subMeshIndex > 0 || m._subMeshes.Count > 1)
                {
                    first = Math.Min(ci.subMeshIndex, last);
                    last = first;
                }
                for (int s = first; s <= last; s++)
                {
                    int[] src = m._subMeshes[s];
                    int[] dst = new int[src.Length];
                    for (int i = 0; i < src.Length; i++) dst[i] = src[i] + offset;
                    if (mergeSubMeshes) merged.AddRange(dst);
                    else subMeshes.Add(dst);
                }
            }

            Clear();
            _vertices = vertices.ToArray();
            _normals = normals.ToArray();
            _tangents = tangents.ToArray();
            _uv = uv.ToArray();
            _uv2 = uv2.ToArray();
            _colors = colors.ToArray();
            if (mergeSubMeshes) subMeshes.Add(merged.ToArray());
            if (subMeshes.Count == 0) subMeshes.Add(new int[0]);
            _subMeshes = subMeshes;
            _topologies = new List<MeshTopology>();
            for (int i = 0; i < subMeshes.Count; i++) _topologies.Add(MeshTopology.Triangles);
            RecalculateBounds();
        }

        internal Mesh Copy()
        {
            Mesh copy = new Mesh();
            copy.name = name;
            copy._vertices = (Vector3[])_vertices.Clone();
            copy._normals = (Vector3[])_normals.Clone();
            copy._tangents = (Vector4[])_tangents.Clone();
            copy._uv = (Vector2[])_uv.Clone();
            copy._uv2 = (Vector2[])_uv2.Clone();
            copy._uv3 = (Vector2[])_uv3.Clone();
            copy._uv4 = (Vector2[])_uv4.Clone();
            copy._colors = (Color[])_colors.Clone();
            copy._subMeshes = new List<int[]>();
            foreach (int[] s in _subMeshes) copy._subMeshes.Add((int[])s.Clone());
            copy._topologies = new List<MeshTopology>(_topologies);
            copy.bounds = bounds;
            return copy;
        }
    }
}
