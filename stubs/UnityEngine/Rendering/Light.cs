// Stand-in for the engine's UnityEngine.Light: holds its settings; lights nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        private static readonly List<Light> s_enabled = new List<Light>();

        public LightType type { get; set; } = LightType.Point;

        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;

        public float bounceIntensity { get; set; } = 1f;

        public float range { get; set; } = 10f;

        public LightShadows shadows { get; set; } = LightShadows.None;

        public LightRenderMode renderMode { get; set; }

        public int cullingMask { get; set; } = -1;

        // The enabled lights of that type whose culling mask takes the layer.
        public static Light[] GetLights(LightType type, int layer)
        {
            s_enabled.RemoveAll(l => l == null);
            List<Light> found = new List<Light>();
            foreach (Light light in s_enabled)
            {
                if (light.type == type && (layer < 0 || (light.cullingMask & (1 << layer)) != 0))
                {
                    found.Add(light);
                }
            }
            return found.ToArray();
        }

        internal override void OnEngineEnable()
        {
            if (!s_enabled.Contains(this))
            {
                s_enabled.Add(this);
            }
            base.OnEngineEnable();
        }

        internal override void OnEngineDisable()
        {
            s_enabled.Remove(this);
            base.OnEngineDisable();
        }
    }
}
