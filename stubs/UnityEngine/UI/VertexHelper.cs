// Stand-in for the engine's UnityEngine.UI.VertexHelper: the vertex and index lists a graphic fills.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class VertexHelper : IDisposable
    {
        private readonly List<Vector3> _positions = new List<Vector3>();
        private readonly List<Color32> _colors = new List<Color32>();
        private readonly List<Vector2> _uv0S = new List<Vector2>();
        private readonly List<Vector2> _uv1S = new List<Vector2>();
        private readonly List<Vector2> _uv2S = new List<Vector2>();
        private readonly List<Vector2> _uv3S = new List<Vector2>();
        private readonly List<Vector3> _normals = new List<Vector3>();
        private readonly List<Vector4> _tangents = new List<Vector4>();
        private readonly List<int> _indices = new List<int>();

        private static readonly Vector4 s_DefaultTangent = new Vector4(1f, 0f, 0f, -1f);
        private static readonly Vector3 s_DefaultNormal = Vector3.back;

        public VertexHelper()
        {
        }

        public void Clear()
        {
            _positions.Clear();
            _colors.Clear();
            _uv0S.Clear();
            _uv1S.Clear();
            _uv2S.Clear();
            _uv3S.Clear();
            _normals.Clear();
            _tangents.Clear();
            _indices.Clear();
        }

        public int currentVertCount
        {
            get { return _positions.Count; }
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            vertex.position = _positions[i];
            vertex.color = _colors[i];
            vertex.uv0 = _uv0S[i];
            vertex.uv1 = _uv1S[i];
            vertex.uv2 = _uv2S[i];
            vertex.uv3 = _uv3S[i];
            vertex.normal = _normals[i];
            vertex.tangent = _tangents[i];
        }

        public void SetUIVertex(UIVertex vertex, int i)
        {
            _positions[i] = vertex.position;
            _colors[i] = vertex.color;
            _uv0S[i] = vertex.uv0;
            _uv1S[i] = vertex.uv1;
            _uv2S[i] = vertex.uv2;
            _uv3S[i] = vertex.uv3;
            _normals[i] = vertex.normal;
            _tangents[i] = vertex.tangent;
        }

        /// <summary>
        /// Only clears the lists and keeps them, where Unity's VertexHelper releases them back to
        /// its list pool.
        /// </summary>
        public void Dispose()
        {
            Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0, Vector2 uv1, Vector3 normal, Vector4 tangent)
        {
            AddVert(position, color, uv0, uv1, Vector2.zero, Vector2.zero, normal, tangent);
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0, Vector2 uv1, Vector2 uv2, Vector2 uv3, Vector3 normal, Vector4 tangent)
        {
            _positions.Add(position);
            _colors.Add(color);
            _uv0S.Add(uv0);
            _uv1S.Add(uv1);
            _uv2S.Add(uv2);
            _uv3S.Add(uv3);
            _normals.Add(normal);
            _tangents.Add(tangent);
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            AddVert(position, color, uv0, Vector2.zero, s_DefaultNormal, s_DefaultTangent);
        }

        public void AddVert(UIVertex v)
        {
            AddVert(v.position, v.color, v.uv0, v.uv1, v.uv2, v.uv3, v.normal, v.tangent);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            _indices.Add(idx0);
            _indices.Add(idx1);
            _indices.Add(idx2);
        }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            if (verts == null)
            {
                return;
            }
            int startIndex = currentVertCount;
            for (int i = 0; i < verts.Count; i++)
            {
                AddVert(verts[i]);
                _indices.Add(startIndex + i);
            }
        }

        public void GetUIVertexStream(List<UIVertex> stream)
        {
            if (stream == null)
            {
                return;
            }
            stream.Clear();
            for (int i = 0; i < _indices.Count; i++)
            {
                UIVertex vertex = new UIVertex();
                PopulateUIVertex(ref vertex, _indices[i]);
                stream.Add(vertex);
            }
        }
    }
}
