using UnityEngine;

namespace GamePlay.Bezier
{
    /// <summary>
    /// A sampled point on a curve.
    /// </summary>
    public struct SplineSample
    {
        public Vector3 Point { get; set; }
    }
}
