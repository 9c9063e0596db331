/*
 * Camera image effect that builds blurred copies of the frame at 1/2, 1/4 and 1/8 resolution and
 * combines them with the full frame in one final shader pass. Pass 0 downsamples to the half and
 * quarter levels, pass 1 extracts bright areas into the eighth level, and passes 2 then 3 blur
 * every level through a scratch target. The results and the inspector values are then bound and
 * pass 4 draws into the destination. The material is created on demand and reused, and _previousPV
 * carries camera-matrix state from one frame to the next.
 */
using System;
using UnityEngine;

namespace ImageEffects
{
	/// <summary>
	/// RequireComponent guarantees that GetComponent&lt;Camera&gt; in Start finds a camera;
	/// ExecuteInEditMode runs the effect in the editor as well.
	/// </summary>
	[RequireComponent(typeof(Camera))]
	[ExecuteInEditMode]
	public class PostProcessingEffects : MonoBehaviour
	{
		public Shader Shader;

		private UnityEngine.Material _material;

		/// <summary>
		/// Optional lookup texture. When it is assigned, it is bound as "_LUT" with clamped
		/// wrapping on every frame.
		/// </summary>
		public Texture2D _LUT;

		/// <summary>
		/// When this is assigned, OnGUI stretches it over the whole screen on top of everything
		/// else.
		/// </summary>
		public RenderTexture lol;

		[Range(-0.005f, 0.005f)]
		public float _ChromaticAberration;

		[Range(0.0f, 1.5f)]
		public float _bloomThreshold = 0.25f;

		[Range(0.0f, 2.5f)]
		public float _bloomIntensity = 0.75f;

		[Range(-2f, 2f)]
		public float _vignetting;

		[Range(0.0f, 10f)]
		public float _vignettingBlurPower;

		[Range(0f, 1f)]
		public float _focalDistance = 0.5f;

		[Range(1f, 15f)]
		public float _DOFBlurPower = 1f;

		private Camera _camera;

		/// <summary>
		/// Holds last frame's GPU projection times view matrix. It starts as identity, so the first
		/// rendered frame sees identity as its previous value.
		/// </summary>
		private Matrix4x4 _previousPV = Matrix4x4.identity;
        
		private void Start()
		{
			this._camera = base.GetComponent<Camera>();
			// The OR keeps any depth texture modes that other components already requested and
			// adds the depth texture.
			this._camera.depthTextureMode |= DepthTextureMode.Depth;
		}
        
		public UnityEngine.Material Material
		{
			get
			{
				// Unity's bool test on an Object is false both for null and for a destroyed native
				// material, so a lost material is rebuilt. HideAndDontSave keeps the material out
				// of the hierarchy and out of saved scenes.
				if (!_material)
				{
					this._material = new UnityEngine.Material(this.Shader);
					this._material.hideFlags = HideFlags.HideAndDontSave;
				}
				return this._material;
			}
		}
        
		private void OnGUI()
        {
            if (lol)
                GUI.DrawTexture(
	                new Rect(0, 0, Screen.width, Screen.height), 
	                lol
                );
        }
        
		private void OnRenderImage(RenderTexture sourceTexture, RenderTexture destTexture)
		{
			// Without a shader the frame is copied through unchanged, so the camera still shows an
			// image.
			if (!this.Shader)
			{
				GraphicsWrapper.Blit(sourceTexture, destTexture);
				return;
			}
			if (this._LUT)
			{
				this._LUT.wrapMode = TextureWrapMode.Clamp;
				this.Material.SetTexture("_LUT", this._LUT);
			}
			sourceTexture.filterMode = FilterMode.Bilinear;
			// Sizes use integer division, so a 1920x1080 source gives 960x540, 480x270 and 240x135
			// targets.
			RenderTexture halfTexture = RenderTexture.GetTemporary(sourceTexture.width / 2, 
				sourceTexture.height / 2, 0, sourceTexture.format);
			halfTexture.filterMode = FilterMode.Bilinear;
			GraphicsWrapper.Blit(sourceTexture, halfTexture, this.Material, 0);
			RenderTexture quarterTexture = RenderTexture.GetTemporary(sourceTexture.width / 4, 
				sourceTexture.height / 4, 0, sourceTexture.format);
			quarterTexture.filterMode = FilterMode.Bilinear;
			// The quarter level is read from the half level, so each step only halves the
			// resolution again.
			GraphicsWrapper.Blit(halfTexture, quarterTexture, this.Material, 0);
			RenderTexture eighthTexture = RenderTexture.GetTemporary(sourceTexture.width / 8, 
				sourceTexture.height / 8, 0, sourceTexture.format);
			eighthTexture.filterMode = FilterMode.Bilinear;
			// "_Parameters" must be set before pass 1, because that pass fills the eighth level
			// straight from the full-resolution source using the threshold and intensity.
			this.Material.SetVector("_Parameters", new Vector2(this._bloomThreshold, _bloomIntensity));
			GraphicsWrapper.Blit(sourceTexture, eighthTexture, this.Material, 1);
			RenderTexture halfScratch = RenderTexture.GetTemporary(halfTexture.width, halfTexture.height, 0, sourceTexture.format);
			halfScratch.filterMode = FilterMode.Bilinear;
			// Each level ping-pongs through a scratch target of the same size, passes 2 then 3.
			// The blurred result ends back in the level texture, which is the one bound below.
			GraphicsWrapper.Blit(halfTexture, halfScratch, this.Material, 2);
			GraphicsWrapper.Blit(halfScratch, halfTexture, this.Material, 3);
			RenderTexture quarterScratch = RenderTexture.GetTemporary(quarterTexture.width, quarterTexture.height, 0, sourceTexture.format);
			quarterScratch.filterMode = FilterMode.Bilinear;
			GraphicsWrapper.Blit(quarterTexture, quarterScratch, this.Material, 2);
			GraphicsWrapper.Blit(quarterScratch, quarterTexture, this.Material, 3);
			RenderTexture eighthScratch = RenderTexture.GetTemporary(eighthTexture.width, eighthTexture.height, 0, sourceTexture.format);
			eighthScratch.filterMode = FilterMode.Bilinear;
			GraphicsWrapper.Blit(eighthTexture, eighthScratch, this.Material, 2);
			GraphicsWrapper.Blit(eighthScratch, eighthTexture, this.Material, 3);
			this.Material.SetTexture("_DownsampledAndBlurred2", halfTexture);
			this.Material.SetTexture("_DownsampledAndBlurred4", quarterTexture);
			this.Material.SetTexture("_DownsampledAndBlurred8", eighthTexture);
			this.Material.SetFloat("_ChromaticAberration", this._ChromaticAberration);
			this.Material.SetFloat("_vignetting", this._vignetting);
			this.Material.SetFloat("_vignettingBlurPower", this._vignettingBlurPower);
			this.Material.SetFloat("_focalDistance", this._focalDistance);
			this.Material.SetFloat("_DOFBlurPower", this._DOFBlurPower);
			// The previous frame's matrix is uploaded before _previousPV is overwritten.
			// GetGPUProjectionMatrix with true adapts the projection to the platform's
			// render-to-texture convention, and "_currentPV" receives the inverse of this frame's
			// matrix.
			this.Material.SetMatrix("_previousPV", this._previousPV);
			this._previousPV = GL.GetGPUProjectionMatrix(this._camera.projectionMatrix, true) * 
				this._camera.worldToCameraMatrix;
			this.Material.SetMatrix("_currentPV", Matrix4x4.Inverse(this._previousPV));
			GraphicsWrapper.Blit(sourceTexture, destTexture, this.Material, 4);
			// All six temporaries go back to Unity's pool after the final pass. Any early return
			// added between GetTemporary and here would keep them checked out.
			RenderTexture.ReleaseTemporary(halfTexture);
			RenderTexture.ReleaseTemporary(quarterTexture);
			RenderTexture.ReleaseTemporary(eighthTexture);
			RenderTexture.ReleaseTemporary(halfScratch);
			RenderTexture.ReleaseTemporary(quarterScratch);
			RenderTexture.ReleaseTemporary(eighthScratch);
		}
	}
}
