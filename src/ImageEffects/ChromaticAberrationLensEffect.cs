/*
 * Post-process for the attached camera that sets the shader's _ChromaticAberration float from
 * ChromaticAberrationAmount and blits through the material. The Inspector limits that amount to 0
 * to 100. With no shader assigned, it copies the source to the destination.
 */
using UnityEngine;

namespace ImageEffects
{
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class ChromaticAberrationLensEffect : MonoBehaviour
    {
        public Shader Shader;

        private Material _material;
        [Range(0.0f, 100.0f)]
        public float ChromaticAberrationAmount;

        public Material Material
        {
            get
            {
                if (!_material)
                {
                    _material = new Material(Shader);
                    _material.hideFlags = HideFlags.HideAndDontSave;
                }

                return _material;
            }
        }

        private void OnRenderImage(RenderTexture sourceTexture, RenderTexture destTexture)
        {
            if (Shader)
            {
                Material.SetFloat("_ChromaticAberration", ChromaticAberrationAmount);
                GraphicsWrapper.Blit(sourceTexture, destTexture, Material);
            }
            else
            {
                // This fallback keeps the image reaching the destination, so the camera's output
                // still appears when Shader is unset.
                GraphicsWrapper.Blit(sourceTexture, destTexture);
            }
        }
    }
}
