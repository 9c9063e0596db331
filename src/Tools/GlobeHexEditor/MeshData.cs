/*
 * Holds parallel lists of triangle indices, vertices, colours and UVs for one mesh; Clear empties
 * all four for reuse.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;

namespace Tools.GlobeHexEditor
{
    public partial class MeshData
    {
        public List<int> Triangles;
        public List<Vector3> Verticies;
        public List<Color> Colors;
        public List<Vector2> Uv;

        public MeshData()
        {
            Triangles = new List<int>();
            Verticies = new List<Vector3>();
            Colors = new List<Color>();
            Uv = new List<Vector2>();
        }

        public void Clear()
        {
            Triangles.Clear();
            Verticies.Clear();
            Colors.Clear();
            Uv.Clear();
        }

        /// <summary>
        /// Sizes Uv to the vertex count with default(Vector2) as fill, even when Uv is empty;
        /// GetAlignedUvsOrEmpty does so only when some UVs exist.
        /// </summary>
        public void AlignUv()
        {
            Utils.Resize(Uv, Verticies.Count, default(Vector2));
        }

        public List<Vector2> GetAlignedUvsOrEmpty()
        {
            if (Uv.Count > 0)
            {
                Utils.Resize(Uv, Verticies.Count, default(Vector2));
            }

            return Uv;
        }
    }
}
