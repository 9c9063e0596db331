/*
 * Collects per-hex fill and edge-outline settings for one mesh build, keyed by grid position.
 * Hexes must be added with AddHex before colours or outlines can be set on them, because the
 * setters skip absent positions. The outline helpers find border or neighbour edges through
 * HexCoordinatesHelper and turn each direction into an edge index 0–5. Each edge keeps a single
 * outline whose style the latest call overwrites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Tools.GlobeHexEditor
{
    public class HexGridMeshData
    {
        /// <summary>
        /// Lookup by position and an insertion-ordered list of the same HexMeshData objects; AddHex
        /// keeps them in step.
        /// </summary>
        public Dictionary<Vector2Int, HexMeshData> _hexes = new Dictionary<Vector2Int, HexMeshData>();
        public List<HexMeshData> Hexes = new List<HexMeshData>();
        
        /// <summary>
        /// The first add for a position wins, so a later call with a different generateFullHex flag
        /// is ignored.
        /// </summary>
        public void AddHex(Vector2Int position, bool generateFullHex)
        {
            if (_hexes.ContainsKey(position))
            {
                return;
            }

            HexMeshData newHex = new HexMeshData();
            newHex.Position = position;
            newHex.ShouldGenerateFullHex = generateFullHex;
            _hexes[position] = newHex;
            Hexes.Add(newHex);
        }

        public void SetHexColor(Vector2Int position, Color color)
        {
            if (_hexes.ContainsKey(position))
            {
                _hexes[position].Color = color;
            }
        }

        public void SetAllEdgeOutline(Vector2Int position, float width, Color color, int priority)
        {
            for (int i = 0; i < 6; i++)
            {
                SetOutline(position, i, width, color, priority);
            }
        }

        /// <summary>
        /// Angle of a unit vector from up, 0–360°, going through the +x side first: (1,0) gives 90
        /// and (−1,0) gives 270. The input must be normalised for Acos to give a meaningful angle.
        /// </summary>
        private float GetAngle(Vector2 a)
        {
            bool sideIsRight = Vector3.Dot(a, Vector2.right) >= 0;
            float dot = Vector3.Dot(a, Vector2.up);
            float angle = Mathf.Acos(dot) * Mathf.Rad2Deg;
            return sideIsRight ? angle : 360 - angle;
        }

        /// <summary>
        /// Styles every edge of a listed hex whose neighbour is not in the list, which is the
        /// area's border. List.Contains scans the list, so the cost grows with the square of its
        /// size.
        /// </summary>
        public void SetAreaOutline(List<Vector2Int> outlineHexes, float width, Color color, int priority)
        {
            foreach (Vector2Int hexIndex in outlineHexes)
            {
                foreach (HexDirections direction in HexCoordinatesHelper.AllDirections)
                {
                    Vector2Int directionPosition = HexCoordinatesHelper.GetNextCoordinates(hexIndex, direction);
                    bool isInArea = outlineHexes.Contains(directionPosition);
                    if (!isInArea)
                    {
                        int edgeIndex = GetNeighbourEdgeIndex(directionPosition, hexIndex);
                        SetOutline(hexIndex, edgeIndex, width, color, priority);
                    }
                }
            }
        }

        /// <summary>
        /// Same as SetAreaOutline, but the area is every hex added so far.
        /// </summary>
        public void MakeGlobalMeshOutline(float width, Color color, int priority)
        {
            foreach (var hex in Hexes)
            {
                foreach (HexDirections direction in HexCoordinatesHelper.AllDirections)
                {
                    Vector2Int directionPosition = HexCoordinatesHelper.GetNextCoordinates(hex.Position, direction);
                    bool isInArea = _hexes.ContainsKey(directionPosition);
                    if (!isInArea)
                    {
                        int edgeIndex = GetNeighbourEdgeIndex(directionPosition, hex.Position);
                        SetOutline(hex.Position, edgeIndex, width, color, priority);
                    }
                }
            }
        }

        /// <summary>
        /// Both callers set the resulting edge on the second argument's hex, and only the direction
        /// matters, so radius 1 is enough. y is flipped, and the +30° shift makes edge k cover 60k
        /// − 30° to 60k + 30°. Example: a difference pointing straight up becomes down, which is
        /// 180°; plus 30 gives 210, and dividing by 60 truncates to edge 3.
        /// </summary>
        private int GetNeighbourEdgeIndex(Vector2Int hexIndex, Vector2Int neighbourHexIndex)
        {
            float radius = 1f;
            Vector3 hexPosition = HexCoordinatesHelper.GetPosition(hexIndex, radius);
            Vector3 neighbourPosition = HexCoordinatesHelper.GetPosition(neighbourHexIndex, radius);
            Vector3 difVector = (neighbourPosition - hexPosition).normalized;
            difVector.y *= -1f;
            float hexElementAngle = (GetAngle(difVector) + 30f) % 360f;
            int edgeIndex = (int) (hexElementAngle / 60f);
            return edgeIndex;
        }

        /// <summary>
        /// Restyles, on each existing neighbour, the edge shared with this hex; absent neighbours
        /// are skipped.
        /// </summary>
        public void SetOutlineForNeighbours(Vector2Int hexIndex, float width, Color color, int priority)
        {
            foreach (HexDirections direction in HexCoordinatesHelper.AllDirections)
            {
                Vector2Int directionPosition = HexCoordinatesHelper.GetNextCoordinates(hexIndex, direction);
                bool isInArea = _hexes.ContainsKey(directionPosition);
                if (isInArea)
                {
                    int edgeIndex = GetNeighbourEdgeIndex(hexIndex, directionPosition);
                    SetOutline(directionPosition, edgeIndex, width, color, priority);
                }
            }
        }

        /// <summary>
        /// At most one outline per edge index: an existing one is restyled in place, so the last
        /// call decides width, colour and priority.
        /// </summary>
        private void SetOutline(Vector2Int position, int index, float width, Color color, int priority)
        {
            if (_hexes.ContainsKey(position))
            {
                HexMeshData hexMeshData = _hexes[position];
                var outline = hexMeshData.Outlines.Find(someOutline => someOutline.EdgeIndex == index);
                if (outline == null)
                {
                    outline = new HexOutlineMeshData();
                    outline.EdgeIndex = index;
                    hexMeshData.Outlines.Add(outline);
                }

                outline.Width = width;
                outline.Color = color;
                outline.DrawPriority = priority;
            }
        }

        /// <summary>
        /// Sorts each hex's outlines by width, ascending; OrderBy is stable, so equal widths keep
        /// the order they were added in.
        /// </summary>
        public void CalculateHexesOutlinesOrder()
        {
            foreach (var hex in _hexes.Values)
            {
                CalculateHexOutlinesOrder(hex);
            }
        }

        private void CalculateHexOutlinesOrder(HexMeshData hex)
        {
            if (hex.Outlines.Count == 0)
            {
                return;
            }
            
            hex.Outlines = hex.Outlines.OrderBy(h => h.Width).ToList();
        }
    }
}
