using System;
using UnityEngine;

namespace GamePlay
{
    /// <summary>
    /// The tint a unit flashes when hit: its color and how strong it is over time.
    /// </summary>
    [Serializable]
    public class HitEffectSettings
    {
        public Color Color = Color.red;
        public AnimationCurve IntensityCurve = new AnimationCurve();
    }
}
