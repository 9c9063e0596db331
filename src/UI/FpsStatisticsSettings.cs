/*
 * Serializable set of four tunable FPS statistics values, with the defaults shown here.
 */
namespace UI
{
    using System;
    using UnityEngine;

    [Serializable]
    public class FpsStatisticsSettings
    {
        public float LowBound = 0.25f;

        public float HighBound = 1f;

        public int MinValidBoundedElements = 2;

        public int MaxAllowedFpsRange = 5;
    }
}
