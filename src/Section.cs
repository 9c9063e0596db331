/*
 * Numbered section that gathers map points; AddMapPoint goes through AddUnique, and MapPoints
 * returns the live list rather than a copy.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;

public class Section : MonoBehaviour
{
    public int Id;

    private readonly List<MapPoint> _mapPoints = new List<MapPoint>();

    public List<MapPoint> MapPoints
    {
        get { return _mapPoints; }
    }

    public void AddMapPoint(MapPoint mapPoint)
    {
        _mapPoints.AddUnique(mapPoint);
    }
}
