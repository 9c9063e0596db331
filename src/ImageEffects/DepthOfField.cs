/*
 * Depth-of-field post-process for the attached camera. Start enables the camera's depth texture.
 * Each frame, shader pass 0 copies the source into a half-resolution texture, and passes 1 and 2
 * run back and forth between two half-size textures. Pass 3 then builds the full-resolution output
 * from the source and that downsampled result, using the focal distance and blur power. Without a
 * shader, the source is copied unchanged.
 */
using UnityEngine;

namespace ImageEffects
{
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class DepthOfField : MonoBehaviour
    {
        public Shader Shader;

        private Material _material;
        [Range(0.0f, 1.0f)]
        public float FocalDistance = 0.5f;
        [Range(1.0f, 15.0f)]
        public float BlurPower = 1.0f;

        private void Start()
        {
            GetComponent<Camera>().depthTextureMode |= DepthTextureMode.Depth;
        }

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
                sourceTexture.filterMode = FilterMode.Bilinear;
                // Shifting by one halves each side, e.g. 1920x1080 gives 960x540.
                RenderTexture halfTexture1 = RenderTexture.GetTemporary(
                    sourceTexture.width >> 1, sourceTexture.height >> 1, 0, sourceTexture.format);
                halfTexture1.filterMode = FilterMode.Bilinear;
                GraphicsWrapper.Blit(sourceTexture, halfTexture1, Material, 0);

                RenderTexture halfTexture2 = RenderTexture.GetTemporary(
                    halfTexture1.width, halfTexture1.height, 0, halfTexture1.format);
                halfTexture2.filterMode = FilterMode.Bilinear;
                GraphicsWrapper.Blit(halfTexture1, halfTexture2, Material, 1);
                // Pass 2 writes back into halfTexture1, so that texture, not halfTexture2, holds
                // the result bound as _downsampled.
                GraphicsWrapper.Blit(halfTexture2, halfTexture1, Material, 2);

                Material.SetFloat("_focalDistance", FocalDistance);
                Material.SetFloat("_blurPower", BlurPower);
                Material.SetTexture("_downsampled", halfTexture1);
                GraphicsWrapper.Blit(sourceTexture, destTexture, Material, 3);

                // Both temporaries go back to the pool only after the final blit has read them.
                RenderTexture.ReleaseTemporary(halfTexture1);
                RenderTexture.ReleaseTemporary(halfTexture2);
            }
            else
            {
                GraphicsWrapper.Blit(sourceTexture, destTexture);
            }
        }
    }
}
