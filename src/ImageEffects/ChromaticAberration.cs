/*
 * Post-process for the attached camera that copies ChromaticAberrationAmount into the shader's
 * _ChromaticAberration float and blits the image through the material. When no shader is assigned,
 * it copies the image unchanged.
 */
using UnityEngine;

namespace ImageEffects
{
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class ChromaticAberration : MonoBehaviour
    {
        public Shader Shader;
        [Range(-0.005f, 0.005f)]
        public float ChromaticAberrationAmount;

        private Material _material;

        public Material Material
        {
            get
            {
                // Created on first use; HideAndDontSave keeps the material out of the hierarchy
                // and out of saved scenes.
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
                GraphicsWrapper.Blit(sourceTexture, destTexture);
            }
        }
    }
}
