/*
 * Camera image effect that darkens or brightens the screen edges using a blurred
 * quarter-resolution copy of the frame. OnRenderImage downsamples with pass 0, blurs with passes 1
 * and 2 through a scratch target of equal size, then binds the blurred texture and both settings
 * and composes the output with pass 3. The material is built lazily from Shader and reused across
 * frames.
 */
using UnityEngine;

namespace ImageEffects
{
	[RequireComponent(typeof(Camera))]
	[ExecuteInEditMode]
	public class Vignetting : MonoBehaviour
    {
        public Shader Shader;
        
		private UnityEngine.Material _material;
        
        [Range(-2f, 2f)]
		public float VignettingAmount;
        
        [Range(0f, 10f)]
		public float BlurPower;
        
        public UnityEngine.Material Material
		{
			get
			{
				if (!_material)
				{
					this._material = new UnityEngine.Material(this.Shader);
					this._material.hideFlags = HideFlags.HideAndDontSave;
				}

				return this._material;
			}
		}
        
        private void OnRenderImage(RenderTexture sourceTexture, RenderTexture destTexture)
		{
			if (!Shader)
			{
				GraphicsWrapper.Blit(sourceTexture, destTexture);
				return;
			}
			
			sourceTexture.filterMode = FilterMode.Bilinear;
			// Integer division, so a 1280x720 source yields a 320x180 target.
			RenderTexture downsampled = RenderTexture.GetTemporary(
				sourceTexture.width / 4, sourceTexture.height / 4, 0, 
				sourceTexture.format
			);
			
			downsampled.filterMode = FilterMode.Bilinear;
			GraphicsWrapper.Blit(sourceTexture, downsampled, Material, 0);
			RenderTexture scratchTexture = RenderTexture.GetTemporary(
				downsampled.width, downsampled.height, 0, downsampled.format
			);
			
			scratchTexture.filterMode = FilterMode.Bilinear;
			GraphicsWrapper.Blit(downsampled, scratchTexture, Material, 1);
			// The second blur pass writes back into downsampled, and that is the texture bound as
			// "_downsampled" below; scratchTexture is only an intermediate.
			GraphicsWrapper.Blit(scratchTexture, downsampled, Material, 2);
			Material.SetFloat("_vignetting", VignettingAmount);
			Material.SetFloat("_blurPower", BlurPower);
			Material.SetTexture("_downsampled", downsampled);
			GraphicsWrapper.Blit(sourceTexture, destTexture, Material, 3);
			// Both temporaries are released after pass 3, the last pass that reads them.
			RenderTexture.ReleaseTemporary(downsampled);
			RenderTexture.ReleaseTemporary(scratchTexture);
        }
    }
}
