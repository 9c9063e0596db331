/*
 * Recolours each rendered camera frame through a lookup texture. When both a shader and LUT are
 * assigned, the LUT is handed to shader pass 0. Otherwise the frame is copied through unchanged,
 * so the effect can sit on a camera without its assets.
 */
using UnityEngine;

namespace ImageEffects
{
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class LUTColorCorrection : MonoBehaviour
    {
        public Shader Shader;
        private Material _material;

        public Texture2D LUT;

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
            if (Shader && LUT)
            {
                // Clamping stops lookups at the texture's edges from wrapping around to the
                // opposite side.
                LUT.wrapMode = TextureWrapMode.Clamp;
                Material.SetTexture("_LUT", LUT);
                GraphicsWrapper.Blit(sourceTexture, destTexture, Material, 0);
            }
            else
            {
                GraphicsWrapper.Blit(sourceTexture, destTexture);
            }
        }
    }
}
