/*
 * Plain data holders for one hex's position, fill and per-edge outlines, and for one edge
 * outline's style, filled by HexGridMeshData and read when meshes are built.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tools.GlobeHexEditor
{
    public class HexMeshData
    {
        public Vector2Int Position;
        public bool ShouldGenerateFullHex;
        public bool IsControlled;
        public Color Color;
        
        public List<HexOutlineMeshData> Outlines;

        public HexMeshData()
        {
            Outlines = new List<HexOutlineMeshData>();
        }
    }

    public class HexOutlineMeshData
    {
        public Color Color;
        /// <summary>
        /// 0–5; HexFactory draws edge e between corners e − 1 and e.
        /// </summary>
        public int EdgeIndex;
        public float Width;
        public int DrawPriority;
    }
}
