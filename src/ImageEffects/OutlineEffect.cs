/*
 * Outline effect built on ImageEffect: callers find it for a camera and call ProccesImage with a
 * source and a target. It builds a full-size two-colour mask from the source, shrinks it by
 * _scale, spreads it with four diagonal draws, and combines the result with the source into the
 * target. It also answers colour requests keyed by hotspot type. A quality setting turns it on or
 * off, and both the colour requests and the switching arrive over the shared command stream.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UI;
using Yarx;
using Assets.Scripts.Common;

namespace ImageEffects
{
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class OutlineEffect : ImageEffect
    {
        public const string EVENT_SWITCH_OUTLINE_STATE = "OutlineEffect.SwitchOutline";
        public const string EVENT_GET_COLOR = "OutlineEffect.GetColor";

        [SerializeField]
        private Color _defaultColor;

        [SerializeField]
        private Color _callToActionColor;

        private const float _pixelSize = 0.0005f;

        /// <summary>
        /// Right-shift applied to the source size for the working buffers: 1 halves 1920x1080 to
        /// 960x540, and 4 gives 120x67.
        /// </summary>
        [SerializeField, Range(1, 4)]
        private int _scale = 1;

        [SerializeField, Range(0.3f, 4)]
        private float _thickness = 0.5f;


        protected override void Awake()
        {
            // base.Awake creates _subscriptions and binds the camera, so it must run before the
            // adds below.
            base.Awake();
            
            _subscriptions.Add(CommandsStreams.Main.Subscribe<bool>(EVENT_SWITCH_OUTLINE_STATE, SwitchOutlineState));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Action<Color>, int>(EVENT_GET_COLOR, GetColor));

            // The initial enabled state follows the quality setting. EVENT_SWITCH_OUTLINE_STATE
            // can change it later.
            var setBestQuality = QualitySettingsController.IsBestOultineEnabled();
            SwitchOutlineState(setBestQuality);
        }

        /// <summary>
        /// Replies through the callback with the colour for Ally or CallToAction, and with
        /// Color.clear for any other value, so the caller always gets an answer.
        /// </summary>
        private void GetColor(Action<Color> returnResult, int value)
        {
            if (value == (int)HotspotImageType.Ally)
            {
                returnResult.Invoke(_defaultColor);
                return;
            }
            if (value == (int)HotspotImageType.CallToAction)
            {
                returnResult.Invoke(_callToActionColor);
                return;
            }

            returnResult.Invoke(Color.clear);
        }

        private void SwitchOutlineState(bool setBestQualityOutline)
        {
            enabled = setBestQualityOutline;
        }

        private void BlitOutline(RenderTexture target, float offsetX, float offsetY)
        {
            Material.SetFloat("_OffsetX", offsetX);
            Material.SetFloat("_OffsetY", offsetY);
            GraphicsWrapper.Blit(target, Material, 2);
        }

        public override void ProccesImage(RenderTexture source, RenderTexture target)
        {
            var w = source.width >> _scale;
            var h = source.height >> _scale;

            source.filterMode = FilterMode.Bilinear;
            var rtMask = RenderTexture.GetTemporary(source.width, source.height, 0, source.format);
            rtMask.filterMode = FilterMode.Bilinear;
            Graphics.SetRenderTarget(rtMask.colorBuffer, source.depthBuffer);
            GL.Clear(false, true, Color.clear);
            Material.SetFloat("_StencilRef", 1);
            Material.SetColor("_OutlineColor", _defaultColor);
            GraphicsWrapper.Blit(source, Material, 0);
            Material.SetFloat("_StencilRef", 2);
            Material.SetColor("_OutlineColor", _callToActionColor);
            GraphicsWrapper.Blit(source, Material, 0);

            var rtTemp = RenderTexture.GetTemporary(w, h, 0, source.format);
            rtTemp.filterMode = FilterMode.Bilinear;
            GraphicsWrapper.Blit(rtMask, rtTemp, Material, 1);
            GraphicsWrapper.DiscardContentsWrapper(rtMask);

            var rtOut = RenderTexture.GetTemporary(w, h, 0, source.format);
            rtOut.filterMode = FilterMode.Bilinear;
            Graphics.SetRenderTarget(rtOut);
            GL.Clear(false, true, Color.clear);
            // With the default _thickness of 0.5 this is 0.00025 on each axis.
            var offset = _pixelSize * _thickness;
            BlitOutline(rtTemp, offset, offset);
            BlitOutline(rtTemp, -offset, offset);
            BlitOutline(rtTemp, offset, -offset);
            BlitOutline(rtTemp, -offset, -offset);
            GraphicsWrapper.DiscardContentsWrapper(rtTemp);
            RenderTexture.ReleaseTemporary(rtTemp);

            Material.SetTexture("_DownsampledAndBlurred", rtOut);

            // rtMask is cleared and reused for the final image. Pass 4 and then pass 3 draw from
            // the source into it, with rtOut bound as _DownsampledAndBlurred, before pass 4 copies
            // the result to the target.
            Graphics.SetRenderTarget(rtMask.colorBuffer, source.depthBuffer);
            GL.Clear(false, true, Color.clear);
            GraphicsWrapper.Blit(source, Material, 4);
            GraphicsWrapper.Blit(source, Material, 3);

            GraphicsWrapper.Blit(rtMask, target, Material, 4);

            // Temporaries go back to the pool only after the last blit that reads them.
            RenderTexture.ReleaseTemporary(rtMask); 
            GraphicsWrapper.DiscardContentsWrapper(rtOut);
            RenderTexture.ReleaseTemporary(rtOut);
        }
    }
}
