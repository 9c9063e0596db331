/*
 * Shared base for the older camera effects. It holds the shader and output texture set in the
 * inspector and builds their material on first use.
 */
using System;
using UnityEngine;

namespace ImageEffects
{
    [System.Obsolete]
    public class ImageEffectBase : MonoBehaviour
    {
        public Shader Shader;
        public RenderTexture TargetTexture;

        private Material _material;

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

        protected void BlitToScreen(Camera camera, RenderTexture shaderTexture)
        {
            // Clearing the camera target before the null-destination blit sends the copy to the
            // screen. The source's contents are then discarded.
            camera.targetTexture = null;

            GraphicsWrapper.Blit(shaderTexture, null);
            GraphicsWrapper.DiscardContentsWrapper(shaderTexture);
        }

        void Awake()
        {
        }

        void Start()
        {
        }
    }
}
