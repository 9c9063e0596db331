/*
 * Editor behaviour that builds hex grids on a globe, loads saved ones and routes mouse clicks to
 * them. The on-screen button and LoadGrid both go through AddNewGrid, which parents a new
 * GlobeEditorGrid under the globe and registers it in _grids. Update raycasts each left click and
 * hands the hit hex to every grid that holds it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Tools.GlobeHexEditor
{
	public class GlobeEditor : MonoBehaviour
	{
		[SerializeField] 
		private GameObject _globe;
		
		[SerializeField]
		private Material _hexMesh;
		
		[SerializeField] 
		private float _globeRadius = 3.4f;

		[SerializeField] 
		private float _hexRadius = 0.25f;

		private List<GlobeEditorGrid> _grids = new List<GlobeEditorGrid>();

		public List<GlobeEditorGrid> Grids => _grids;
		public GameObject Globe => _globe;

		private void Awake()
		{
			// Sets the "Transition" flag on the Animator found from the globe upward through its
			// parents.
			Globe.GetComponentInParent<Animator>().SetBool("Transition", true);
		}

		private void OnGUI()
		{
			if (!GUI.Button(new Rect(0, 0, 100, 100), "Add new grid"))
			{
				return;
			}
			
			// A new grid starts with one added hex at (0,0) plus its potential neighbours.
			AddNewGrid().CreateNew();
		}

		public void ClearGrids()
		{
			// Same string HexLabels subscribes to as EVENT_CLEAR_ALL, so all labels return to
			// their pool.
			CommandsStreams.Main.OnNext("HexLabels.clear");
			foreach (var grid in _grids)
			{
				Destroy(grid.gameObject);
			}
			
			_grids.Clear();
		}

		public void LoadGrid(string name, Vector3 rotation, List<HexInfo> hexes)
		{
			GlobeEditorGrid grid = AddNewGrid(name);
			// The rotation is read as Euler angles relative to the globe.
			grid.transform.localRotation = Quaternion.Euler(rotation);
			foreach (HexInfo hexInfo in hexes)
			{
				grid.LoadHex(hexInfo.Id, hexInfo.X, hexInfo.Y);
			}
		}
		
		private GlobeEditorGrid AddNewGrid(string name = null)
		{
			// An unnamed grid uses up one id from the counter that hexes also draw from.
			var newGridGameObject = new GameObject(name ?? "HexGrid" + HexIdGenerator.GetNextId());
			// Passing false keeps the grid's local transform relative to the globe rather than its
			// world pose.
			newGridGameObject.transform.SetParent(Globe.transform, false);
			var gridComponent = newGridGameObject.AddComponent<GlobeEditorGrid>();
			gridComponent.Initialize(_globeRadius, _hexRadius, _hexMesh);
			Grids.Add(gridComponent);
			return gridComponent;
		}

		private void Update()
		{
			var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			if (Input.GetMouseButtonDown(0) && Physics.Raycast(ray, out RaycastHit hitInfo))
			{
				var hexComponent = hitInfo.collider.GetComponent<GlobeEditorHex>();
				foreach (var grid in Grids.Where(grid => grid.HasHex(hexComponent)))
				{
					grid.OnClick(hexComponent);
				}
			}
		}
	}
}
