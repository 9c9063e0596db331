using System;
using ServerData;
using UnityEngine;

namespace Tools.GlobeHexEditor
{
    /// <summary>
    /// Outline colour used for one globe point type when a sector is selected.
    /// </summary>
    [Serializable]
    public class SelectionColor
    {
        public GlobePoints.TypeE Type;
        public Color OutlineColor;
    }
}
