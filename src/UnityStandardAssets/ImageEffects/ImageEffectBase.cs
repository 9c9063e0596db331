using UnityEngine;

namespace UnityStandardAssets.ImageEffects {
	[RequireComponent(typeof(Camera))]
	[AddComponentMenu("")] // Hide in menu
	public class ImageEffectBase : MonoBehaviour {
		/// Provides a shader property that is set in the inspector
		/// and a material instantiated from the shader
		public Shader shader;

		Material m_Material;

		protected virtual void Start() {
			// Disable if we don't support image effects
			if (!SystemInfo.supportsImageEffects) {
				enabled = false;
				return;
			}

			// Disable the image effect if the shader can't
			// run on the users graphics card
			if (!shader || !shader.isSupported)
				enabled = false;
		}

		protected Material material {
			// Created on first access from shader, so shader must be set by then. The material is
			// hidden and never saved with the scene.
			get {
				if (m_Material == null) {
					m_Material = new Material(shader);
					m_Material.hideFlags = HideFlags.HideAndDontSave;
				}
				return m_Material;
			}
		}

		/// <summary>
		/// Destroys the material on disable. The next access to material creates a new one.
		/// </summary>
		protected virtual void OnDisable() {
			if (m_Material)
				DestroyImmediate(m_Material);
		}
	}
}
