/*
 * Drives rim-light shader values on a set of renderers. Each added renderer is wrapped with
 * defaults read from its first material that has all three rim properties. The public methods
 * write given settings, those defaults, or a blend between them to every matching material of
 * every renderer.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GamePlay
{
    public class RimHighlightController
    {
        /// <summary>
        /// Property IDs are resolved once and reused, which avoids string lookups on every write.
        /// </summary>
        private static readonly int RimCutter = Shader.PropertyToID("_RimCutter");
        private static readonly int RimColor = Shader.PropertyToID("_RimColor");
        private static readonly int RimPower = Shader.PropertyToID("_RimPower");

        private readonly List<RimLightRenderer> _rimLightMaterials = new List<RimLightRenderer>();

        public void AddRenderers(IList<Renderer> renderers)
        {
            for (int i = 0; i < renderers.Count; i++)
            {
                Renderer renderer = renderers[i];
                // Null entries and particle renderers are skipped. Duplicates are not filtered, so
                // a renderer added twice is written twice.
                if (renderer == null || renderer is ParticleSystemRenderer)
                {
                    continue;
                }

                _rimLightMaterials.Add(new RimLightRenderer(renderer));
            }
        }

        public virtual void ResetHighlight()
        {
            foreach (RimLightRenderer rimLightMaterial in _rimLightMaterials)
            {
                rimLightMaterial.ApplyToMaterial(rimLightMaterial.DefaultSettings);
            }
        }

        public virtual void SetHighlight(RimLightSettings settings)
        {
            foreach (RimLightRenderer rimLightMaterial in _rimLightMaterials)
            {
                rimLightMaterial.ApplyToMaterial(settings);
            }
        }

        public virtual void LerpToDefault(RimLightSettings lerpFrom, float t)
        {
            foreach (RimLightRenderer rimLightMaterial in _rimLightMaterials)
            {
                // Each renderer blends toward its own defaults, so renderers with different source
                // materials end at different values for the same t.
                rimLightMaterial.ApplyToMaterial(lerpFrom.Lerp(rimLightMaterial.DefaultSettings, t));
            }
        }

        /// <summary>
        /// Although foreach copies this struct, its renderer and material list are references, so
        /// ApplyToMaterial works on shared objects.
        /// </summary>
        private struct RimLightRenderer
        {
            public readonly RimLightSettings DefaultSettings;

            private readonly Renderer _renderer;
            private readonly List<Material> _materials;

            public RimLightRenderer(Renderer renderer)
            {
                _renderer = renderer;

                // Defaults are read through sharedMaterials, which does not create material
                // instances.
                Material[] rendererMaterials = renderer.sharedMaterials;

                Material materialForDefaults = null;
                foreach (Material rendererMaterial in rendererMaterials)
                {
                    if (IsValidMaterial(rendererMaterial))
                    {
                        materialForDefaults = rendererMaterial;
                        break;
                    }
                }

                if (materialForDefaults != null)
                {
                    DefaultSettings.Color = materialForDefaults.GetColor(RimColor);
                    DefaultSettings.Cutter = materialForDefaults.GetFloat(RimCutter);
                    DefaultSettings.Power = materialForDefaults.GetFloat(RimPower);
                }
                else
                {
                    // A renderer with no suitable material falls back to black color, cutter 1 and
                    // power 0.
                    DefaultSettings.Color = Color.black;
                    DefaultSettings.Cutter = 1f;
                    DefaultSettings.Power = 0f;
                }

                // Every ApplyToMaterial call reuses this list; 4 is only its starting capacity.
                _materials = new List<Material>(4);
            }

            public void ApplyToMaterial(RimLightSettings settings)
            {
                // GetMaterials refills the reusable list on each call, so materials changed on the
                // renderer after construction are still picked up.
                _renderer.GetMaterials(_materials);
                foreach (Material material in _materials)
                {
                    // Materials that lack any of the three properties are left untouched.
                    if (IsValidMaterial(material))
                    {
                        material.SetFloat(RimCutter, settings.Cutter);
                        material.SetColor(RimColor, settings.Color);
                        material.SetFloat(RimPower, settings.Power);
                    }
                }
            }

            private static bool IsValidMaterial(Material material)
            {
                return material != null && material.HasProperty(RimCutter) && material.HasProperty(RimColor) &&
                       material.HasProperty(RimPower);
            }
        }
    }
}
