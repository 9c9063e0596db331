/*
 * Collects Line items grouped by material through AddLine, then draws them in one of two ways. In
 * DynamicMesh mode, LateUpdate packs every queued line into one dynamic mesh, with one submesh and
 * one renderer material per group. In GL mode, OnRenderObject emits the lines as immediate GL
 * triangles for the configured camera. Both paths dequeue what they draw, so lines must be added
 * again each frame to stay visible.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class LineBatch : MonoBehaviour {
	public enum BatchMode {
		GL,
		DynamicMesh
	}

	public BatchMode Mode;
	public Camera Camera;
	public MeshFilter MeshFilter;
	public MeshRenderer MeshRenderer;

	/// <summary>
	/// Holds a per-material queue plus running totals that AddLine increments; LateUpdate uses the
	/// vertex and index totals to size its arrays before draining the queue.
	/// </summary>
	class MaterialLinesData {
		public int VertsCount;
		public int ColorsCount;
		public int UvsCount;
		public int TrianglesCount;
		public Queue<Line> Lines = new Queue<Line>();
	}

	class LinesData {
		public Material Material;
		public MaterialLinesData Data;
	}

	private readonly List<LinesData> _lines = new List<LinesData>();
	private Mesh _mesh;
	private List<Material> _materials;

	public static LineBatch I {
		get;
		private set;
	}

	private void Start() {
		I = this;
	}

	void OnDestroy() {
		if (I == this) {
			I = null;
		}
	}

	void LateUpdate() {
		if (Mode != BatchMode.DynamicMesh) {
			return;
		}

		if (_mesh == null) {
			_mesh = new Mesh();
			MeshFilter.mesh = _mesh;
			_mesh.MarkDynamic();
			_materials = new List<Material>();
		}
		_materials.Clear();
		_mesh.Clear();
		// There is one submesh per material group, including groups with nothing queued this
		// frame, which get an empty index array.
		_mesh.subMeshCount = _lines.Count;

		// Totals are summed before allocation; TrianglesCount is reset only after the second loop,
		// because it still sizes each group's index array there.
		int verts = 0;
		int triangles = 0;
		foreach (var line in _lines) {
			verts += line.Data.VertsCount;
			triangles += line.Data.TrianglesCount;
			line.Data.VertsCount = 0;
			line.Data.ColorsCount = 0;
			line.Data.UvsCount = 0;
		}
		Vector3[] vertices = new Vector3[verts];
		Vector3[] normals = new Vector3[verts];
		Color[] colors = new Color[verts];
		Vector2[] uvs = new Vector2[verts];
		int[][] tris = new int[_lines.Count][];
		int v = 0;
		int offset = 0;
		int trisIndex = 0;
		foreach (var line in _lines) {
			_materials.Add(line.Material);
			var indices = new int[line.Data.TrianglesCount];
			int triIndex = 0;
			while (line.Data.Lines.Count > 0) {
				Line lineData = line.Data.Lines.Dequeue();
				for (int j = 0; j < lineData.Vertices.Length; j++) {
					normals[v] = lineData.Normals[j];
					colors[v] = lineData.Colors[j];
					uvs[v] = lineData.UV[j];
					vertices[v++] = lineData.Vertices[j];
				}
				for (int i = 0; i < lineData.Indices.Length; i++) {
					// Line indices are local to the line, so they are shifted by the number of
					// vertices already written: two 4-vertex lines with indices 0..3 end up as
					// 0..3 and 4..7.
					indices[triIndex++] = lineData.Indices[i] + offset;
				}
				offset += lineData.Vertices.Length;
			}
			tris[trisIndex++] = indices;
			line.Data.TrianglesCount = 0;
		}
		_mesh.vertices = vertices;
		_mesh.normals = normals;
		_mesh.uv = uvs;
		_mesh.colors = colors;
		for (int i = 0; i < tris.Length; i++) {
			_mesh.SetTriangles(tris[i], i);
		}
		_mesh.RecalculateBounds();
		MeshRenderer.materials = _materials.ToArray();
	}

	void OnRenderObject() {
		if (Mode == BatchMode.GL) {
			// OnRenderObject runs for every rendering camera; only the configured one draws and
			// drains the queues.
			if (Camera.current != Camera || _lines.Count == 0) {
				return;
			}
			var gpuProjection = GL.GetGPUProjectionMatrix(Camera.projectionMatrix, false);
			GL.PushMatrix();
			GL.LoadProjectionMatrix(gpuProjection);
			foreach (var line in _lines) {
				line.Material.SetPass(0);
				GL.Begin(GL.TRIANGLES);
				while (line.Data.Lines.Count > 0) {
					DrawLine(line.Data.Lines.Dequeue());
				}
				GL.End();
			}
			GL.PopMatrix();
		}
	}

	private void DrawLine(Line line) {
		// Reads Indices three at a time and emits one triangle per triple with per-vertex color,
		// UV and position, so the length of Indices has to be a multiple of three.
		for (int i = 0; i < line.Indices.Length; i += 3) {
			int indexA = line.Indices[i];
			int indexB = line.Indices[i + 1];
			int indexC = line.Indices[i + 2];
			GL.Color(line.Colors[indexA]);
			var uv = line.UV[indexA];
			GL.TexCoord2(uv.x, uv.y);
			var vertex = line.Vertices[indexA];
			GL.Vertex3(vertex.x, vertex.y, vertex.z);
			GL.Color(line.Colors[indexB]);
			uv = line.UV[indexB];
			GL.TexCoord2(uv.x, uv.y);
			vertex = line.Vertices[indexB];
			GL.Vertex3(vertex.x, vertex.y, vertex.z);
			GL.Color(line.Colors[indexC]);
			uv = line.UV[indexC];
			GL.TexCoord2(uv.x, uv.y);
			vertex = line.Vertices[indexC];
			GL.Vertex3(vertex.x, vertex.y, vertex.z);
		}
	}

	internal void AddLine(Line item) {
		MaterialLinesData materialLinesData = null;
		// Groups are matched by Material reference with a linear search; a new material is
		// appended, so submesh and material order follow first appearance.
		for (int i = 0; i < _lines.Count; i++) {
			var lineData = _lines[i];
			if (lineData.Material == item.Material) {
				materialLinesData = lineData.Data;
				break;
			}
		}
		if (materialLinesData == null) {
			materialLinesData = new MaterialLinesData();
			_lines.Add(new LinesData() {
				Material = item.Material,
				Data = materialLinesData
			});
		}
		materialLinesData.Lines.Enqueue(item);
		materialLinesData.VertsCount += item.Vertices.Length;
		materialLinesData.ColorsCount += item.Colors.Length;
		materialLinesData.UvsCount += item.UV.Length;
		materialLinesData.TrianglesCount += item.Indices.Length;
	}
}
