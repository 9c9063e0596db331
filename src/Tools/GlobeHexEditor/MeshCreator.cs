/*
 * Turns MeshData buffers into Unity Mesh objects. Generate fills one MeshData from a
 * HexGridMeshData through the HexFactory, adding for each hex an optional full body and then its
 * outlines. Create(MeshData) copies one buffer into a single-submesh mesh. Create(MeshData[])
 * concatenates vertices, colours and UVs and gives each input its own submesh, with triangle
 * indices offset by the vertex counts that precede it.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using UnityEngine;

namespace Tools.GlobeHexEditor
{
    public class MeshCreator
    {
        private readonly HexFactory _factory;

        public MeshCreator(HexFactory factory)
        {
            this._factory = factory;
        }

        public MeshData Generate(HexGridMeshData grid)
        {
            var meshData = new MeshData();
            // Runs before the loop, so each hex's Outlines are read in the order it sets.
            grid.CalculateHexesOutlinesOrder();
            foreach (var hexData in grid.Hexes)
            {
                if (hexData.ShouldGenerateFullHex)
                {
                    this._factory.AddHexMesh(meshData, hexData.Position, hexData.Color);
                }
                foreach (var outline in hexData.Outlines)
                {
                    this._factory.AddOutlinePart(meshData, hexData.Position, outline);
                }
            }

            return meshData;
        }

        public Mesh Create(MeshData meshData)
        {
            var mesh = new Mesh();
            mesh.vertices = meshData.Verticies.ToArray();
            mesh.triangles = meshData.Triangles.ToArray();
            mesh.colors = meshData.Colors.ToArray();
            mesh.uv = meshData.GetAlignedUvsOrEmpty().ToArray();

            mesh.RecalculateBounds();
            mesh.RecalculateNormals();
            mesh.RecalculateTangents();
            return mesh;
        }

        public Mesh Create(MeshData[] meshDatas)
        {
            if (meshDatas == null || meshDatas.Length == 0)
                return new Mesh();
            if (meshDatas.Length == 1)
                return Create(meshDatas[0]);
            // If any input has UVs, every input is padded to its vertex count, keeping combined
            // UVs aligned with combined vertices; otherwise uv stays empty.
            var hasUvs = meshDatas.Any(data => data.Uv.Count > 0);
            
            var mesh = new Mesh();
            var verticies = new List<Vector3>();
            var combinedUvs = new List<Vector2>();
            var combinedColors = new List<Color>();

            for (var i = 0; i < meshDatas.Length; i++)
            {
                var meshData = meshDatas[i];
                verticies.AddRange(meshData.Verticies);
                combinedColors.AddRange(meshData.Colors);
                if (hasUvs)
                {
                    meshData.AlignUv();
                    combinedUvs.AddRange(meshData.Uv);
                }
            }
            mesh.vertices = verticies.ToArray();
            mesh.colors = combinedColors.ToArray();
            mesh.uv = combinedUvs.ToArray();
            // One submesh per input; the two-buffer call in HexSelection fills both.
            mesh.subMeshCount = 2;
            var triangleStartIndex = 0;
            for (var i = 0; i < meshDatas.Length; i++)
            {
                var triangle = meshDatas[i];
                // The offset is the running total of earlier vertex counts: with 7 vertices in the
                // first buffer, the second buffer's indices start at 7.
                triangleStartIndex += i > 0 ? meshDatas[i - 1].Verticies.Count : 0;
                mesh.SetTriangles(triangle.Triangles, i, true, triangleStartIndex);
            }
            
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();
            mesh.RecalculateTangents();
            return mesh;
        }
    }
}
