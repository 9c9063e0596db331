/*
 * Inspector-serialized drawing settings for one globe sector type: colors, an outline width slider
 * limited to 0–1, and a draw priority.
 */
using UnityEngine;

namespace Tools.GlobeHexEditor
{
    [System.Serializable]
    public class GlobePointSettings
    {
        public GlobeSectorType Type;
        public bool CanDrawOnNonControlledArea;
        public Color OutlineColor;
        public Color Color;
        public bool ShouldAffectNeighbourOutline;
        [Range(0f, 1f)] public float OutlineWidth;
        public int DrawPriority;
    }
}
