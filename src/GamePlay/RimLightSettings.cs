using System;
using ServerData;
using UnityEngine;

namespace GamePlay
{
    /// <summary>
    /// Rim light of a material: its color, where the rim starts (Cutter) and how sharp it is
    /// (Power).
    /// </summary>
    [Serializable]
    public struct RimLightSettings
    {
        public Color Color;
        public float Cutter;
        public float Power;

        public static RimLightSettings Create(HighlightingProperty property)
        {
            var data = property.Data;
            return new RimLightSettings
            {
                Color = new Color(data.RimColor.R, data.RimColor.G, data.RimColor.B),
                Cutter = data.RimCut,
                Power = data.RimPower
            };
        }

        /// <summary>
        /// t of 0 gives these settings and 1 gives target.
        /// </summary>
        public RimLightSettings Lerp(RimLightSettings target, float t)
        {
            return new RimLightSettings
            {
                Color = Color.Lerp(Color, target.Color, t),
                Cutter = Mathf.Lerp(Cutter, target.Cutter, t),
                Power = Mathf.Lerp(Power, target.Power, t)
            };
        }
    }
}
