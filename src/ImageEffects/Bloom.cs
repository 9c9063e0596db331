/*
 * Applies bloom after a camera renders, by shrinking its render texture, blurring it through
 * shader passes 0 to 2 and blending the result in with pass 3. When the output is the same
 * texture, pass 4 copies the blend back. Start records the camera's original target texture, and
 * OnPreRender puts it back before each frame, because OnPostRender switches the camera to
 * TargetTexture. Without a shader the frame is copied straight through.
 */
using System;
using UnityEngine;

namespace ImageEffects
{
	[Obsolete]
	[RequireComponent(typeof(Camera))]
	[ExecuteInEditMode]
	public class Bloom : ImageEffectBase
	{
		[Range(0.0f, 1.5f)]
		public float BloomThreshold = 0.25f;
		[Range(0.0f, 2.5f)]
		public float BloomIntensity = 0.75f;
		[Range(2, 5)]
		public int BloomResolution = 2;

		private Camera _camera;
		private RenderTexture _sharedTexture;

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
				RenderTextureFormat format = _camera.targetTexture.format;
                // The names are swapped twice, so width follows the texture width: 1920x1080 with
                // BloomResolution 2 gives 480x270.
                int sourceWidth = _camera.targetTexture.height;
                int sourceHeight = _camera.targetTexture.width;
				
				int width = sourceHeight >> BloomResolution;
				int height = sourceWidth >> BloomResolution;

                Material.SetVector("_Parameters", new Vector2(BloomThreshold, BloomIntensity));

                _camera.targetTexture.filterMode = FilterMode.Bilinear;
				RenderTexture downsampled = RenderTexture.GetTemporary(width, height, 0, format);
				downsampled.filterMode = FilterMode.Bilinear;
				GraphicsWrapper.Blit(_camera.targetTexture, downsampled, Material, 0);
				GraphicsWrapper.DiscardContentsWrapper(downsampled, discardDepth: false);

                RenderTexture blurred = RenderTexture.GetTemporary(width, height, 0, format);
				blurred.filterMode = FilterMode.Bilinear;
				GraphicsWrapper.Blit(downsampled, blurred, Material, 1);
				GraphicsWrapper.DiscardContentsWrapper(blurred, discardDepth: false);
				GraphicsWrapper.Blit(blurred, downsampled, Material, 2);
				GraphicsWrapper.DiscardContentsWrapper(downsampled, discardDepth: false);
				// The blurred result is back in downsampled after pass 2, so the second temporary
				// can be released here.
				RenderTexture.ReleaseTemporary(blurred);
				
				Material.SetTexture("_DownsampledAndBlurred", downsampled);

				_camera.targetTexture = TargetTexture;
				
				// When the output is the shared texture itself, pass 3 writes to a full-size
				// temporary and pass 4 copies it back, rather than reading and writing one
				// texture.
				if (_sharedTexture == TargetTexture)
				{
					//For mobile gles this not work.
					//Fix: create temp fullscreen and blit to it, than blit back

					RenderTexture temp = RenderTexture.GetTemporary(sourceHeight, sourceWidth, 0, format);
					downsampled.wrapMode = TextureWrapMode.Repeat;
					GraphicsWrapper.Blit(_sharedTexture, temp, Material, 3);
					GraphicsWrapper.DiscardContentsWrapper(temp, discardDepth: false);
					GraphicsWrapper.Blit(temp, _sharedTexture, Material, 4);
					RenderTexture.ReleaseTemporary(temp);
				}
				else
				{
					// Any other target is blended through pass 3 with a null destination, and the
					// shared texture's contents are then discarded.
					GraphicsWrapper.Blit(_sharedTexture, null, Material, 3);
					GraphicsWrapper.DiscardContentsWrapper(_sharedTexture);
				}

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
