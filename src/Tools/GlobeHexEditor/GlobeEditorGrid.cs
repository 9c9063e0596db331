/*
 * Keeps one grid's hexes in two lists: added hexes and potential hexes, which are candidate slots
 * next to added ones. Adding a hex removes it from the potential list and creates potential hexes
 * at each free neighbouring coordinate; clicking toggles a hex between the two states. HasHex
 * checks both lists, so no coordinate gets a second hex.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Tools.GlobeHexEditor
{
	public class GlobeEditorGrid : MonoBehaviour
	{
		private readonly HexFactory _factory = new HexFactory();
		private readonly List<GlobeEditorHex> _hexes = new List<GlobeEditorHex>();
		private readonly List<GlobeEditorHex> _potentialHexes = new List<GlobeEditorHex>();

		public List<GlobeEditorHex> Hexes => _hexes;
		
		public void Initialize(float globeRadius, float hexRadius, Material hexMaterial)
		{
			_factory.Initialize(globeRadius, hexRadius, transform, hexMaterial, false);
		}

		public void LoadHex(int id, int x, int y)
		{
			// A coordinate already in use is only promoted if it is a potential hex, taking the
			// saved id; an already added one is left as it is.
			if (HasHex(x, y))
			{
				var potentialHex = _potentialHexes.Find(hex => hex.X == x && hex.Y == y);
				if (potentialHex != null)
				{
					potentialHex.Id = id;
					OnClick(potentialHex);
				}
			}
			else
			{
				AddNewHex(_factory.CreateHex(id, x, y));
			}
		}
		
		public void CreateNew()
		{
			AddNewHex(_factory.CreateHex(HexIdGenerator.GetNextId(), 0, 0));
		}

		private void AddNewHex(GlobeEditorHex hex)
		{
			hex.MarkAsAdded();
			Hexes.Add(hex);
			// Removal comes before neighbours are added, and AddPotentialHexes skips taken
			// coordinates, so the hex's own slot is never refilled.
			_potentialHexes.Remove(hex);
			AddPotentialHexes(hex);
		}

		private void AddPotentialHexes(GlobeEditorHex hex)
		{
			var hexCoordinates = new Vector2Int(hex.X, hex.Y);
			foreach (var direction in HexCoordinatesHelper.AllDirections)
			{
				TryAddNewPotentialHex(HexCoordinatesHelper.GetNextCoordinates(hexCoordinates, direction));
			}
		}

		private void TryAddNewPotentialHex(Vector2Int hexCoordinates)
		{
			if (!HasHex(hexCoordinates.x, hexCoordinates.y))
			{
				var potentialHex = _factory.CreateHex(HexIdGenerator.GetNextId(), hexCoordinates.x, hexCoordinates.y);
				potentialHex.MarkAsPotential();
				_potentialHexes.Add(potentialHex);
			}
		}
		
		public bool HasHex(GlobeEditorHex hex)
		{
			return Hexes.Contains(hex) || _potentialHexes.Contains(hex);
		}

		public bool HasHex(int x, int y)
		{
			return Hexes.Any(hex => hex.X == x && hex.Y == y) || 
			       _potentialHexes.Any(hex => hex.X == x && hex.Y == y);
		}

		public void OnClick(GlobeEditorHex hex)
		{
			if (_potentialHexes.Contains(hex))
			{
				AddNewHex(hex);
			}
			else if (Hexes.Contains(hex))
			{
				// Demoting a hex keeps its potential neighbours in place; only its own state
				// changes.
				hex.MarkAsPotential();
				Hexes.Remove(hex);
				_potentialHexes.Add(hex);
			}
		}
	}
}
