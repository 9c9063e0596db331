/*
 * Blurs a source texture into a target by shrinking the source, blurring it through shader passes
 * 0 to 2, and blending the bound result with the full-size source in pass 3.
 */
using UnityEngine;

namespace ImageEffects
{
	public class BlurEffect : ImageEffect
	{
		[Range(1, 4)]
		public int BlurPower;

		public override void ProccesImage(RenderTexture source, RenderTexture target)
		{
			// The buffer shrinks by a power of two, e.g. 1920x1080 with BlurPower 2 gives 480x270.
			int width = source.width >> BlurPower;
			int height = source.height >> BlurPower;

			source.filterMode = FilterMode.Bilinear;
			RenderTexture downsampled = RenderTexture.GetTemporary(width, height, 0, source.format);
			downsampled.filterMode = FilterMode.Bilinear;
			GraphicsWrapper.DiscardContentsWrapper(downsampled, discardDepth: true);
			GraphicsWrapper.Blit(source, downsampled, Material, 0);

			RenderTexture blurred = RenderTexture.GetTemporary(width, height, 0, source.format);
			blurred.filterMode = FilterMode.Bilinear;
			GraphicsWrapper.DiscardContentsWrapper(blurred, discardDepth: true);
			GraphicsWrapper.Blit(downsampled, blurred, Material, 1);
			GraphicsWrapper.DiscardContentsWrapper(downsampled, discardDepth: true);
			GraphicsWrapper.Blit(blurred, downsampled, Material, 2);
			GraphicsWrapper.DiscardContentsWrapper(blurred, discardDepth: true);
			RenderTexture.ReleaseTemporary(blurred);

			// Pass 3 reads the blurred copy from this texture slot, so it must be bound before the
			// final blit.
			Material.SetTexture("_DownsampledAndBlurred", downsampled);

			GraphicsWrapper.Blit(source, target, Material, 3);
			GraphicsWrapper.DiscardContentsWrapper(downsampled, discardDepth: true);
			RenderTexture.ReleaseTemporary(downsampled);
		}
	}
}
