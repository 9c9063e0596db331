/*
 * Camera image effect that blends a full-screen overlay texture over the rendered frame, picking
 * the shader pass from BlendMode. With a shader it binds the overlay and the intensity and draws
 * with that pass; without one it copies the frame unchanged.
 */
using UnityEngine;

namespace ImageEffects
{
	[RequireComponent(typeof(Camera))]
	[ExecuteInEditMode]
	public class ScreenOverlay : MonoBehaviour
	{
		public enum BlendType
		{
			Add,
			Multiply,
			Alpha
		}
		public Shader Shader;
		private UnityEngine.Material _material;
		public ScreenOverlay.BlendType BlendMode;
		[Range(0.0f, 30f)]
		public float Intensity = 1f;
		public Texture2D Overlay;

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
			if (this.Shader)
			{
				sourceTexture.filterMode = FilterMode.Bilinear;
				this.Overlay.filterMode = FilterMode.Bilinear;
				this.Material.SetTexture("_overlay", this.Overlay);
				this.Material.SetFloat("_intensity", this.Intensity);
				// The cast relies on the enum order matching the shader's pass order: Add is pass
				// 0, Multiply is pass 1 and Alpha is pass 2.
				GraphicsWrapper.Blit(sourceTexture, destTexture, this.Material, (int)this.BlendMode);
				return;
			}
			GraphicsWrapper.Blit(sourceTexture, destTexture);
		}
	}
}
