/*
 * Converts hex grid coordinates to positions. Columns x and rows y lay out flat-topped hexes with
 * odd columns raised half a row. Those flat positions are then read as arc lengths on a globe to
 * get angles or 3D points. GetNextCoordinates gives the neighbouring cell in one of six directions
 * under the same column offset.
 */
using System;
using UnityEngine;

namespace Tools.GlobeHexEditor
{
    public static class HexCoordinatesHelper
    {
        public static HexDirections[] AllDirections =
        {
            HexDirections.Up,
            HexDirections.RightDiagonal,
            HexDirections.LeftDiagonal,
            HexDirections.Down,
            HexDirections.Right,
            HexDirections.Left
        };
        
        
        public static Vector3 GetPosition(Vector2Int position, float hexRadius)
        {
            // The apothem is cos 30° times the radius; e.g. 0.45 gives about 0.39.
            var innerHexRadius = Mathf.Cos(30 * Mathf.Deg2Rad) * hexRadius;
            var x = position.x;
            var y = position.y;
            return GetPosition(x, y, hexRadius, innerHexRadius);
        }
        
        public static Vector3 GetPosition(Vector2Int position, float hexRadius, float innerHexRadius)
        {
            var x = position.x;
            var y = position.y;
            return GetPosition(x, y, hexRadius, innerHexRadius);
        }

        public static Vector2 GetSphereRotation(int x, int y, float hexRadius, float globeRadius)
        {
            // Uses the overload that derives the apothem from hexRadius.
            var position = GetPosition(new Vector2Int(x, y), hexRadius);

            // Arc length over radius gives radians, and colatitude is offset by 90°, so cell (0,
            // 0) returns (90, 0) degrees.
            var latitude = position.x / globeRadius;
            var colatitude = Mathf.PI / 2 + position.y / globeRadius;
            return new Vector2(colatitude, latitude) * Mathf.Rad2Deg;
        }

        public static Vector3 ProjectToGlobe(Vector3 hexPoint, float globeRadius)
        {
            var latitude = hexPoint.x / globeRadius;
            var colatitude = Mathf.PI / 2 + hexPoint.y / globeRadius;
            // Spherical-to-Cartesian conversion with x as the polar axis; the flat origin maps to
            // (0, 0, globeRadius).
            var x = Mathf.Cos(colatitude) * globeRadius;
            var z = Mathf.Cos(latitude) * Mathf.Sin(colatitude) * globeRadius;
            var y = Mathf.Sin(latitude) * Mathf.Sin(colatitude) * globeRadius;
            return new Vector3(x, y, z);
        }

        public static Vector3 GetPosition(int x, int y, float hexRadius, float innerHexRadius)
        {
            float xPosition = 1.5f * hexRadius * x;
            // Columns sit 1.5 radii apart and rows two apothems apart. Abs keeps the odd-column
            // shift upward for negative x, where x % 2 is -1. E.g. x = 1, y = 0 with radius 0.45
            // gives about (0.675, 0.39, 0).
            float yPosition = 2f * innerHexRadius * y + Mathf.Abs(x % 2 * innerHexRadius);

            return new Vector3(xPosition, yPosition, 0f);
        }

        public static Vector2Int GetNextCoordinates(this Vector2Int position, HexDirections direction)
        {
            // A negative odd x gives x % 2 == -1 and counts as odd, matching the shift in
            // GetPosition.
            bool xIsEven = position.x % 2 == 0;

            switch (direction)
            {
                case HexDirections.Up: return new Vector2Int(position.x, position.y + 1);
                case HexDirections.Down: return new Vector2Int(position.x, position.y - 1);
                case HexDirections.Right: return new Vector2Int(position.x + 1, position.y);
                case HexDirections.Left: return new Vector2Int(position.x - 1, position.y);
                // Diagonal neighbours lie one row down from even columns and one row up from odd
                // ones, because odd columns are raised.
                case HexDirections.RightDiagonal: return new Vector2Int(position.x + 1, position.y + (xIsEven ? -1 : 1));
                case HexDirections.LeftDiagonal: return new Vector2Int(position.x - 1, position.y + (xIsEven ? -1 : 1));
                default: throw new ArgumentOutOfRangeException("direction", direction, null);
            }
        }
    }
}
