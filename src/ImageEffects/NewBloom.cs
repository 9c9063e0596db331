/*
 * Renders the camera into a texture of its own and composites a processed quarter-resolution copy
 * back onto the screen after each frame. Start creates the texture at the camera's pixel size, and
 * OnPreRender points the camera at it. OnPostRender runs passes 0, 1 and 2 on two small buffers,
 * then pass 3 draws the captured frame together with the result to the screen.
 */
using System;
using UnityEngine;

namespace ImageEffects
{
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class NewBloom : MonoBehaviour
    {
        public Shader Shader;
        private Material _material;

        [Range(0, 1.5f)]
        public float BloomThreshold = 0.25f;

        [Range(0, 2.5f)]
        public float BloomIntensity = 0.75f;
        private RenderTexture _mainScreenTexture;
        private Camera _camera;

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

        private void Start()
        {
            _camera = GetComponent<Camera>();
            // The size is read only here, so the texture keeps the camera's pixel size from
            // startup.
            _mainScreenTexture = GraphicsWrapper.CreateRenderTexture(_camera.pixelWidth, _camera.pixelHeight, 24);
        }

        private void OnPreRender()
        {
            _camera.targetTexture = _mainScreenTexture;
        }

        private void OnPostRender()
        {
            if (!Shader)
            {
                // The camera rendered off-screen, so even without a shader the captured frame
                // still has to be copied to the screen.
                GraphicsWrapper.Blit(_mainScreenTexture, null);
                return;
            }

            var w = _camera.targetTexture.width >> 2;
            var h = _camera.targetTexture.height >> 2;
            Material.SetVector("_Parameters", new Vector2(BloomThreshold, BloomIntensity));
            _camera.targetTexture.filterMode = FilterMode.Bilinear;

            var rtTemp1 = RenderTexture.GetTemporary(w, h, 0, _camera.targetTexture.format);
            rtTemp1.filterMode = FilterMode.Bilinear;
            var rtTemp2 = RenderTexture.GetTemporary(w, h, 0, _camera.targetTexture.format);
            rtTemp2.filterMode = FilterMode.Bilinear;
            GraphicsWrapper.Blit(_camera.targetTexture, rtTemp1, Material, 0);
            GraphicsWrapper.Blit(rtTemp1, rtTemp2, Material, 1);
            // rtTemp1 becomes the output of pass 2, so its earlier contents are discarded first.
            GraphicsWrapper.DiscardContentsWrapper(rtTemp1);
            GraphicsWrapper.Blit(rtTemp2, rtTemp1, Material, 2);
            Material.SetTexture("_DownsampledAndBlurred", rtTemp1);
            // Clearing the target makes the null-destination blit below go to the screen.
            // OnPreRender assigns the texture again before the next frame.
            _camera.targetTexture = null;
            GraphicsWrapper.Blit(_mainScreenTexture, null, Material, 3);
            RenderTexture.ReleaseTemporary(rtTemp1);
            RenderTexture.ReleaseTemporary(rtTemp2);
        }
    }
}
