/*
 * Draws coloured outlines for two groups of objects, a default group and a call-to-action group,
 * over the camera image. OnPreRender makes the camera render into _sharedTexture, which is taken
 * at Start or supplied earlier through SetTargetTexture. OnPostRender builds a full-size mask with
 * pass 0 and shrinks it by _scale with pass 1. It then spreads the mask with four diagonal pass-2
 * draws into rtOut and exposes rtOut to pass 3. The result goes to TargetTexture when
 * _sharedTexture is that texture, and to the screen otherwise.
 */
using Assets.Scripts.UI;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ImageEffects
{
    [Obsolete]
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class Outline : ImageEffectBase
    {
        [SerializeField]
        private Color _defaultColor;

        [SerializeField]
        private Color _callToActionColor;

        /// <summary>
        /// Multiplied by _thickness to give the offset of each diagonal draw: the default 0.5 gives
        /// ±0.00025.
        /// </summary>
        private const float _pixelSize = 0.0005f;

        [SerializeField, HideInInspector, Range(1, 4)]
        private int _scale = 1;

        [Range(0.3f, 4), SerializeField]
        private float _thickness = 0.5f;

        private Camera _camera;
        private RenderTexture _sharedTexture;

        // Use this for initialization
        private void Start()
        {
            _camera = GetComponent<Camera>();
            // Keeps a texture handed in through SetTargetTexture before Start instead of replacing
            // it with the camera's own target.
            if (_sharedTexture == null)
            {
                _sharedTexture = _camera.targetTexture;
            }
        }

        public void SetTargetTexture(RenderTexture renderTexture)
        {
            _sharedTexture = renderTexture;
        }

        private void OnPreRender()
        {
            if (_camera != null)
            {
                _camera.targetTexture = _sharedTexture;
            }
        }

        private void OnPostRender()
        {
            // Without a camera from Start, or a target from OnPreRender, there is nothing to
            // process.
            if (_camera == null || _camera.targetTexture == null)
                return;

            if (Shader != null)
            {
                var w = _camera.targetTexture.width >> _scale;
                var h = _camera.targetTexture.height >> _scale;

                _camera.targetTexture.filterMode = FilterMode.Bilinear;
                var rtMask = RenderTexture.GetTemporary(_camera.targetTexture.width, _camera.targetTexture.height, 0, _camera.targetTexture.format);
                rtMask.filterMode = FilterMode.Bilinear;
                // The mask's colour buffer is paired with the camera's depth buffer for the mask
                // passes. The clear resets colour only, leaving that depth buffer as the scene
                // left it.
                Graphics.SetRenderTarget(rtMask.colorBuffer, _camera.targetTexture.depthBuffer);
                GL.Clear(false, true, Color.clear);
                Material.SetFloat("_StencilRef", 1);
                Material.SetColor("_OutlineColor", _defaultColor);
                // Pass 0 runs twice, differing only in _StencilRef and _OutlineColor, so both
                // groups land in the same mask in their own colours.
                GraphicsWrapper.Blit(_camera.targetTexture, Material, 0);
                Material.SetFloat("_StencilRef", 2);
                Material.SetColor("_OutlineColor", _callToActionColor);
                GraphicsWrapper.Blit(_camera.targetTexture, Material, 0);

                var rtTemp = RenderTexture.GetTemporary(w, h, 0, _camera.targetTexture.format);
                rtTemp.filterMode = FilterMode.Bilinear;
                GraphicsWrapper.Blit(rtMask, rtTemp, Material, 1);
                GraphicsWrapper.DiscardContentsWrapper(rtMask);

                var rtOut = RenderTexture.GetTemporary(w, h, 0, _camera.targetTexture.format);
                rtOut.filterMode = FilterMode.Bilinear;
                Graphics.SetRenderTarget(rtOut);
                GL.Clear(false, true, Color.clear);
                // Four copies shifted by ±offset on each axis spread the shrunk mask diagonally.
                // rtOut was cleared first, so only these draws remain in it.
                var offset = _pixelSize * _thickness;
                BlitOutline(rtTemp, offset, offset);
                BlitOutline(rtTemp, -offset, offset);
                BlitOutline(rtTemp, offset, -offset);
                BlitOutline(rtTemp, -offset, -offset);
                GraphicsWrapper.DiscardContentsWrapper(rtTemp);
                RenderTexture.ReleaseTemporary(rtTemp);
                Material.SetTexture("_DownsampledAndBlurred", rtOut);

                // When the camera already writes to TargetTexture, the result is assembled in the
                // cleared rtMask with pass 3 and copied back with pass 4, so that one texture is
                // never read and written in the same blit. Otherwise pass 3 draws straight to the
                // screen.
                if (_sharedTexture == TargetTexture)
                {
                    Graphics.SetRenderTarget(rtMask.colorBuffer, _camera.targetTexture.depthBuffer);
                    GL.Clear(false, true, Color.clear);
                    GraphicsWrapper.Blit(_sharedTexture, Material, 3);
                    _camera.targetTexture = TargetTexture;
                    GraphicsWrapper.Blit(rtMask, TargetTexture, Material, 4);
                }
                else
                {
                    _camera.targetTexture = null;
                    GraphicsWrapper.Blit(_sharedTexture, null, Material, 3);
                    GraphicsWrapper.DiscardContentsWrapper(_sharedTexture);
                }

                RenderTexture.ReleaseTemporary(rtMask);
                GraphicsWrapper.DiscardContentsWrapper(rtOut);
                RenderTexture.ReleaseTemporary(rtOut);
            }
            else
            {
                // Without a shader the captured frame is still sent to the screen.
                BlitToScreen(_camera, _sharedTexture);
            }
        }

        private void BlitOutline(RenderTexture target, float offsetX, float offsetY)
        {
            Material.SetFloat("_OffsetX", offsetX);
            Material.SetFloat("_OffsetY", offsetY);
            GraphicsWrapper.Blit(target, Material, 2);
        }
    }
}
