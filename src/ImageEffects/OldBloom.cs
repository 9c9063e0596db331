/*
 * Applies a four-pass, quarter-resolution chain to each frame through OnRenderImage, using the
 * source and destination that Unity supplies. Passes 0, 1 and 2 alternate between two temporary
 * buffers. Pass 3 then combines the source with the result, bound as _DownsampledAndBlurred, into
 * the destination. Without a shader the frame is copied unchanged.
 */
using UnityEngine;

namespace ImageEffects
{
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class OldBloom : MonoBehaviour
    {
        public Shader Shader;
        private Material _material;

        [Range(0, 1.5f)]
        public float BloomThreshold = 0.25f;

        [Range(0, 2.5f)]
        public float BloomIntensity = 0.75f;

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
                // Quarter size: 1280x720 becomes 320x180.
                var w = sourceTexture.width >> 2;
                var h = sourceTexture.height >> 2;
                Material.SetVector("_Parameters", new Vector2(BloomThreshold, BloomIntensity));
                sourceTexture.filterMode = FilterMode.Bilinear;

                var rtTemp1 = RenderTexture.GetTemporary(w, h, 0, sourceTexture.format);
                rtTemp1.filterMode = FilterMode.Bilinear;
                GraphicsWrapper.Blit(sourceTexture, rtTemp1, Material, 0);
                var rtTemp2 = RenderTexture.GetTemporary(w, h, 0, sourceTexture.format);
                rtTemp2.filterMode = FilterMode.Bilinear;
                GraphicsWrapper.Blit(rtTemp1, rtTemp2, Material, 1);
                // rtTemp1 is the target of pass 2, so its pass-0 result is dropped first.
                GraphicsWrapper.DiscardContentsWrapper(rtTemp1);
                GraphicsWrapper.Blit(rtTemp2, rtTemp1, Material, 2);
                Material.SetTexture("_DownsampledAndBlurred", rtTemp1);
                GraphicsWrapper.Blit(sourceTexture, destTexture, Material, 3);
                // Released only after pass 3 has sampled rtTemp1.
                RenderTexture.ReleaseTemporary(rtTemp1);
                RenderTexture.ReleaseTemporary(rtTemp2);
            }
            else
            {
                GraphicsWrapper.Blit(sourceTexture, destTexture);
            }
        }
    }
}
