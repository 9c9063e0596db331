/*
 * Applies a blur after a camera renders: it shrinks the camera's render texture, blurs it through
 * shader passes 0 to 2, and blends the result into TargetTexture with pass 3. Start records the
 * original target texture, and OnPreRender puts it back before each frame, since OnPostRender
 * leaves the camera on TargetTexture. Without a shader the frame is copied straight through.
 */
using System;
using UnityEngine;

namespace ImageEffects
{
	[Obsolete]
	[RequireComponent(typeof(Camera))]
	[ExecuteInEditMode]
	public class Blur : ImageEffectBase
	{
	 	private Camera _camera;
		private RenderTexture _sharedTexture;
		
		[Range(1, 4)]
		public int BlurPower;

		private void Start()
		{
			_camera = GetComponent<Camera>();
			_sharedTexture = _camera.targetTexture;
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
			if (_camera == null || _camera.targetTexture == null)
			{
				return;
			}
			if (Shader != null)
			{
				// Each step of BlurPower halves the size, e.g. 1920 >> 2 gives 480.
				int width = _camera.targetTexture.width >> BlurPower;
				int height = _camera.targetTexture.height >> BlurPower;

				_camera.targetTexture.filterMode = FilterMode.Bilinear;
                RenderTexture downsampled = RenderTexture.GetTemporary(width, height, 0, _camera.targetTexture.format);
				downsampled.filterMode = FilterMode.Bilinear;
				// Contents are discarded before each write, since the next blit overwrites them.
				GraphicsWrapper.DiscardContentsWrapper(downsampled, discardDepth: true);
				GraphicsWrapper.Blit(_camera.targetTexture, downsampled, Material, 0);

                RenderTexture blurred = RenderTexture.GetTemporary(width, height, 0, _camera.targetTexture.format);
				blurred.filterMode = FilterMode.Bilinear;
				GraphicsWrapper.DiscardContentsWrapper(blurred, discardDepth: true);
				GraphicsWrapper.Blit(downsampled, blurred, Material, 1);
				GraphicsWrapper.DiscardContentsWrapper(downsampled, discardDepth: true);
				GraphicsWrapper.Blit(blurred, downsampled, Material, 2);
				GraphicsWrapper.DiscardContentsWrapper(blurred, discardDepth: true);
				RenderTexture.ReleaseTemporary(blurred);
				
				Material.SetTexture("_DownsampledAndBlurred", downsampled);

				_camera.targetTexture = TargetTexture;
				// The blurred texture is bound before this pass, which blends it with the
				// full-size shared texture.
				GraphicsWrapper.Blit(_sharedTexture, TargetTexture, Material, 3);
				GraphicsWrapper.DiscardContentsWrapper(downsampled, discardDepth: true);
				RenderTexture.ReleaseTemporary(downsampled);
			}
			else
			{
				BlitToScreen(_camera, _sharedTexture);
			}
		}
	}
}
