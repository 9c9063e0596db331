/*
 * Builds single combined meshes from the added hexes of one GlobeEditorGrid, falling back to the
 * first grid found in the scene when none is assigned. CombineOutlineNew fills a HexGridMeshData
 * with per-hex colours and outlines and turns it into a mesh through MeshCreator. CombineAllHexes
 * and MakeOutline instead merge per-hex meshes through Mesh.CombineMeshes, using each hex's world
 * matrix. Every call creates a new GameObject holding the result.
 */
using System.Linq;
using Assets.Scripts.Common;
using UnityEngine;

namespace Tools.GlobeHexEditor
{
	public class GlobeEditorGridCombiner : MonoBehaviour
	{
		[SerializeField] 
		private GlobeEditorGrid _hexGrid;

		[SerializeField] 
		private Material _hexMaterial;

		/// <summary>
		/// Own factory, created in Awake, so the combining methods need Awake to have run.
		/// </summary>
		private HexFactory _hexFactory;
		private GlobeEditorHex _redHex;

		/// <summary>
		/// Outline width for per-hex outlines; the global outline in CombineOutlineNew uses twice
		/// this.
		/// </summary>
		private float _outlineRadius = 0.05f;

		private void Awake()
		{
			_hexFactory = new HexFactory();
			// Radii here are fixed and independent of GlobeEditor's serialized values.
			_hexFactory.Initialize(3.2f, 0.45f, transform, _hexMaterial, false);
		}

		public void CreateHexSelection(int x, int y, float globeRadius, float hexRadius)
		{
			var meshData = new HexGridMeshData();
		}

		public void CombineOutlineNew()
		{
			MeshCreator creator = new MeshCreator(_hexFactory);
			HexGridMeshData data = new HexGridMeshData();

			_hexGrid = _hexGrid != null ? _hexGrid : FindObjectOfType<GlobeEditorGrid>();
			// One random added hex is highlighted; null when the grid has none, which skips the
			// red outlines below.
			_redHex = _hexGrid.Hexes.Any() ? Utils.GetRandom(_hexGrid.Hexes) : null;
			foreach (GlobeEditorHex grid in _hexGrid.Hexes)
			{
				Vector2Int coordinates = new Vector2Int(grid.X, grid.Y);
				data.AddHex(coordinates, true);
				
				// Unity's integer Random.Range excludes its maximum, so each channel ends up
				// between 0 and 254/255.
				data.SetHexColor(coordinates, 
					new Color(Random.Range(0, byte.MaxValue) / 255f,
						Random.Range(0, byte.MaxValue) / 255f, 
						Random.Range(0, byte.MaxValue) / 255f));
				
				data.SetAllEdgeOutline(coordinates, 
				 _outlineRadius, 
				 Color.blue, 0);
			}

			if (_redHex != null)
			{
				Vector2Int redHexCoord = new Vector2Int(_redHex.X, _redHex.Y);
				data.SetAllEdgeOutline(redHexCoord, _outlineRadius, Color.red, 0);
				data.SetOutlineForNeighbours(redHexCoord, _outlineRadius, Color.red, 0);
			}
			// Drawn after the per-hex outlines, at double width.
			data.MakeGlobalMeshOutline(_outlineRadius * 2, Color.yellow, 0);

			MeshData meshData = creator.Generate(data);

			GameObject container = new GameObject("Combined Grid");
			var filter = container.AddComponent<MeshFilter>();
			filter.mesh = creator.Create(meshData);
			
			var renderer = container.AddComponent<MeshRenderer>();
			renderer.material = _hexMaterial;

		}

		public void CombineAllHexes()
		{
			_hexGrid = _hexGrid != null ? _hexGrid : FindObjectOfType<GlobeEditorGrid>();
			
			// With useMatrices true, vertices are baked in world space, so the container at the
			// origin shows them where the hexes sit.
			CombineInstance[] combine = _hexGrid.Hexes.Select(CreateHexCombineInstance).ToArray();
			Mesh mesh = new Mesh();
			mesh.CombineMeshes(combine, true, true);
			mesh.RecalculateBounds();
			mesh.RecalculateNormals();
			mesh.RecalculateTangents();
			
			GameObject container = new GameObject("Combined Grid");
			var filter = container.AddComponent<MeshFilter>();
			filter.mesh = mesh;
			
			var renderer = container.AddComponent<MeshRenderer>();
		}

		private CombineInstance CreateHexCombineInstance(GlobeEditorHex hex)
		{
			return new CombineInstance
			{
				transform = hex.transform.localToWorldMatrix,
				mesh = hex.GetComponent<MeshFilter>().mesh
			};
		}

		private CombineInstance CreateOutlineCombineInstance(GlobeEditorHex hex)
		{
			return new CombineInstance
			{
				transform = hex.transform.localToWorldMatrix,
				mesh = _hexFactory.CreateHexOutline(hex.X, hex.Y, _outlineRadius)
			};
		}

		public void MakeOutline()
		{
			_hexGrid = _hexGrid != null ? _hexGrid : FindObjectOfType<GlobeEditorGrid>();
			
			CombineInstance[] combine = _hexGrid.Hexes
				.Select(CreateOutlineCombineInstance)
				.ToArray();
			
			Mesh mesh = new Mesh();
			mesh.CombineMeshes(combine, true, true);
			mesh.RecalculateBounds();
			mesh.RecalculateNormals();
			mesh.RecalculateTangents();
			
			GameObject container = new GameObject("Combined Outline Grid");
			var filter = container.AddComponent<MeshFilter>();
			filter.mesh = mesh;
			
			var renderer = container.AddComponent<MeshRenderer>();
		}
	}
}
