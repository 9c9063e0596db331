/*
 * Component for one editor hex: its id, grid coordinates and whether it is added or only
 * potential. The two Mark methods switch the state and tint; only MarkAsAdded announces the hex on
 * the command stream, where HexLabels picks it up.
 */
using System;
using Assets.Scripts.Common;
using Yarx.Subjects;

namespace Tools.GlobeHexEditor
{
	using UnityEngine;

	public class GlobeEditorHex : MonoBehaviour, IComparable<GlobeEditorHex>
	{
		public const string EVENT_HEX_ADDED = "EditorHex.onAdd";
		
		public int Id;
		public int X;
		public int Y;
		public bool IsAddedHex { get; private set; }
		private MeshRenderer _meshRenderer;

		/// <summary>
		/// Must run before either Mark method, since it caches the MeshRenderer they use.
		/// </summary>
		public void Initialize(int id, int x, int y)
		{
			Id = id;
			name = Utils.F("Hex [{0},{1}]", x, y);
			X = x;
			Y = y;
			_meshRenderer = GetComponent<MeshRenderer>();
		}

		public void MarkAsAdded()
		{
			IsAddedHex = true;
			Color color = Color.white;
			color.a = 0.3f;
			_meshRenderer.material.color = color;
			
			// Fires on every promotion, including re-adding a demoted hex.
			CommandsStreams.Main.OnNext(EVENT_HEX_ADDED, this);
		}

		public void MarkAsPotential()
		{
			IsAddedHex = false;
			Color color = Color.green;
			color.a = 0.3f;
			_meshRenderer.material.color = color;
		}

		/// <summary>
		/// Orders by X, then Y; Id is ignored, and null sorts first. Example: (1,5) vs (2,0) gives
		/// -1.
		/// </summary>
		public int CompareTo(GlobeEditorHex other)
		{
			if (ReferenceEquals(this, other))
			{
				return 0;
			}

			if (ReferenceEquals(null, other))
			{
				return 1;
			}

			int xComparison = X.CompareTo(other.X);

			if (xComparison != 0)
			{
				return xComparison;
			}

			return Y.CompareTo(other.Y);
		}
	}
}
