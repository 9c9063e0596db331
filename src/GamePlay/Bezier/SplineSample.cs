using UnityEngine;

namespace GamePlay.Bezier
{
    public struct SplineSample
    {
        public Vector3 Point { get; set; }
    }
}
