/*
 * Switches every material under a GameObject between a base shader and its _LQ_Outline variant and
 * sets the outline color. For each renderer it edits either instanced or shared materials, swaps
 * the shader when a counterpart exists, writes _OutlineColor where the material has it, and sends
 * that renderer's materials to SendMaterialsToLight.
 */
using System;
using System.Linq;
using UnityEngine;

namespace UI.Screens.Story
{
    public static class OutlineMaterialHelper
    {
        public static void SetBestOutlineMaterial(GameObject gameObject, Color color, bool shouldSetBestQualityMaterial, bool shouldUseSharedMaterial, bool includeInactive)
        {
            var allRenderers = gameObject.GetComponentsInChildren<Renderer>(includeInactive);

            foreach(var renderer in allRenderers)
            {
                // renderer.materials gives per-renderer instances, while sharedMaterials edits the
                // assets used by every renderer that shares them.
                var materials = shouldUseSharedMaterial ? renderer.sharedMaterials : renderer.materials;

                foreach (var material in materials)
                {
                    // The flag is inverted: best quality means removing the _LQ_Outline suffix.
                    var newShader = GetShader(!shouldSetBestQualityMaterial, material.shader);
                    // Shader.Find returns null when no counterpart exists, and the current shader
                    // is then kept.
                    if (newShader != null)
                    {
                        material.shader = newShader;
                    }

                    if (material.HasProperty("_OutlineColor"))
                    {
                        material.SetColor("_OutlineColor", color);
                    }
                }

                CommandsStreams.Main.OnNext("SendMaterialsToLight.addMaterials", materials.ToList());
            }
        }

        /// <summary>
        /// For example, Toon with setFastOutlineShader true looks up Toon_LQ_Outline, and
        /// Toon_LQ_Outline with false looks up Toon. A shader already in the requested form is
        /// returned unchanged.
        /// </summary>
        private static Shader GetShader(bool setFastOutlineShader, Shader currentShader)
        {
            var name = currentShader.name;
            var isFastOutlineShader = name.EndsWith("_LQ_Outline");

            if (setFastOutlineShader && !isFastOutlineShader)
            {
                return Shader.Find(name + "_LQ_Outline");
            }

            if (!setFastOutlineShader && isFastOutlineShader)
            {
                var nonOutline = name.Substring(0, name.LastIndexOf("_LQ_Outline", StringComparison.Ordinal));
                return Shader.Find(nonOutline);
            }

            return currentShader;
        }
    }
}
