// Stand-in for the engine's UnityEngine.LightProbes: baked probes; the interpolated probe is empty.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class LightProbes : Object
    {
        /// <summary>
        /// This property can be set here, while Unity exposes positions as read-only, so count
        /// follows whatever array is assigned.
        /// </summary>
        public Vector3[] positions { get; set; } = new Vector3[0];

        public SphericalHarmonicsL2[] bakedProbes { get; set; } = new SphericalHarmonicsL2[0];

        public int count
        {
            get { return positions.Length; }
        }

        public static void GetInterpolatedProbe(Vector3 position, Renderer renderer, out SphericalHarmonicsL2 probe)
        {
            probe = new SphericalHarmonicsL2();
            LightProbes probes = LightmapSettings.lightProbes;
            if (probes == null || probes.positions.Length == 0 || probes.bakedProbes.Length == 0)
            {
                return;
            }
            // The nearest baked probe stands in for the engine's tetrahedral interpolation.
            int best = 0;
            float bestDistance = float.MaxValue;
            for (int i = 0; i < probes.positions.Length && i < probes.bakedProbes.Length; i++)
            {
                float d = (probes.positions[i] - position).sqrMagnitude;
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = i;
                }
            }
            probe = probes.bakedProbes[best];
        }
    }
}
