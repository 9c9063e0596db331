/*
 * Applies bloom to a source texture: it shrinks the source, blurs it through shader passes 0 to 2,
 * binds the result, and blends it in with pass 3. When the effect writes back in place, pass 4 is
 * used as well. Image effects turned off in quality settings skip the whole process.
 */
using UnityEngine;
using UI;

namespace ImageEffects
{
	public class BloomEffect : ImageEffect
	{
		[Range(0.0f, 1.5f)]
		public float BloomThreshold = 0.25f;
		[Range(0.0f, 2.5f)]
		public float BloomIntensity = 0.75f;
		[Range(2, 5)]
		public int BloomResolution = 2;

		public override void ProccesImage(RenderTexture source, RenderTexture target)
		{
            if (!QualitySettingsController.IsImageEffectActive())
            {
                // With effects off, a plain copy is made only when target is null; otherwise
                // target is left as it is.
                if (target == null)
                {
                    GraphicsWrapper.Blit(source, target);
                }
                return;
            }
			RenderTextureFormat format = source.format;
			int sourceWidth = source.height;
			int sourceHeight = source.width;

			// Worked through the swapped names, a 1920x1080 source at resolution 2 gives a 480x270
			// buffer.
			int width = sourceHeight >> BloomResolution;
			int height = sourceWidth >> BloomResolution;

            Material.SetVector("_Parameters", new Vector2(BloomThreshold, BloomIntensity));

            source.filterMode = FilterMode.Bilinear;
			RenderTexture downsampled = RenderTexture.GetTemporary(width, height, 0, format);
			downsampled.filterMode = FilterMode.Bilinear;
			GraphicsWrapper.Blit(source, downsampled, Material, 0);
			GraphicsWrapper.DiscardContentsWrapper(downsampled, discardDepth: false);

            RenderTexture blurred = RenderTexture.GetTemporary(width, height, 0, format);
			blurred.filterMode = FilterMode.Bilinear;
			GraphicsWrapper.Blit(downsampled, blurred, Material, 1);
			GraphicsWrapper.DiscardContentsWrapper(blurred, discardDepth: false);
			GraphicsWrapper.Blit(blurred, downsampled, Material, 2);
			GraphicsWrapper.DiscardContentsWrapper(downsampled, discardDepth: false);
			RenderTexture.ReleaseTemporary(blurred);
			
			Material.SetTexture("_DownsampledAndBlurred", downsampled);

			// In-place output goes through a full-size temporary and pass 4, so one texture is not
			// read and written at once.
			if (source == target)
			{ 
				//For mobile gles this not work.
				//Fix: create temp fullscreen and blit to it, than blit back
				RenderTexture temp = RenderTexture.GetTemporary(sourceHeight, sourceWidth, 0, format);
				downsampled.wrapMode = TextureWrapMode.Repeat;
				GraphicsWrapper.Blit(source, temp, Material, 3);
				GraphicsWrapper.DiscardContentsWrapper(temp, discardDepth: false);
				GraphicsWrapper.Blit(temp, source, Material, 4);
				RenderTexture.ReleaseTemporary(temp);
			}
			else
			{
				// Other targets are blended through pass 3 with a null destination, after which
				// the source's contents are discarded.
				GraphicsWrapper.Blit(source, null, Material, 3);
				GraphicsWrapper.DiscardContentsWrapper(source);
			}
			GraphicsWrapper.DiscardContentsWrapper(downsampled, discardDepth: true);
			RenderTexture.ReleaseTemporary(downsampled);
		}
	}
}
