/*
 * Adds a layer built from a quarter-resolution copy of each camera frame. Pass 0 writes the
 * downsampled image using Threshold and Intensity, and pass 1 processes it with Dispersion into a
 * second buffer. Pass 4 then combines that buffer, bound as _DownsampledAndBlurred, with the full
 * source into the destination. Without a shader the frame is copied unchanged.
 */
using System;
using UnityEngine;

namespace ImageEffects
{
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class LensFlares : MonoBehaviour
    {
        public Shader Shader;
        private Material _material;

        [Range(0, 1.5f)]
        public float Threshold = 0.25f;

        [Range(0, 2.5f)]
        public float Intensity = 0.75f;

        public float Dispersion;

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
                // Shifting right by 2 divides by 4 and drops the remainder: a 1920x1080 source
                // gives 480x270 buffers.
                var w = sourceTexture.width >> 2;
                var h = sourceTexture.height >> 2;
                Material.SetVector("_Parameters", new Vector2(Threshold, Intensity));
                // Bilinear filtering lets the downsampling blit blend neighbouring pixels instead
                // of picking single ones.
                sourceTexture.filterMode = FilterMode.Bilinear;

                var rtTemp = RenderTexture.GetTemporary(w, h, 0, sourceTexture.format);
                rtTemp.filterMode = FilterMode.Bilinear;
                GraphicsWrapper.Blit(sourceTexture, rtTemp, Material, 0);
                Material.SetFloat("_Dispersion", Dispersion);
                // Pass 1 reads from the temporary texture and writes to a second one.
                var rtTemp2 = RenderTexture.GetTemporary(w, h, 0, sourceTexture.format);
                rtTemp2.filterMode = FilterMode.Bilinear;
                GraphicsWrapper.Blit(rtTemp, rtTemp2, Material, 1);
                Material.SetTexture("_DownsampledAndBlurred", rtTemp2);
                GraphicsWrapper.Blit(sourceTexture, destTexture, Material, 4);
                // Both temporaries return to Unity's pool only after the final pass has read
                // rtTemp2.
                RenderTexture.ReleaseTemporary(rtTemp);
                RenderTexture.ReleaseTemporary(rtTemp2);
            }
            else
            {
                GraphicsWrapper.Blit(sourceTexture, destTexture);
            }
        }
    }
}
