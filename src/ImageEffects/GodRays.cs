/*
 * Sun-shaft post-process for the attached camera that works at quarter resolution. It clears one
 * small texture with the main camera's skybox and runs pass 0 over the source with that skybox and
 * SunThreshold. Pass 1 then runs twice with _SunPosition set, using blur radii of 1/768 and then
 * 5/768. Pass 2 composes the result over the full source, tinted by SunColor times
 * SunShaftIntensity. Without a shader, the source is copied unchanged.
 */
using UnityEngine;

namespace ImageEffects
{
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class GodRays : MonoBehaviour
    {
        public Shader Shader;

        private Material _material;

        public float SunShaftIntensity;
        public Transform SunTransform;
        public Color SunColor = new Color(1.00f, 1.00f, 1.00f);
        public Color SunThreshold = new Color(0.87f, 0.74f, 0.65f);

        public Material Material
        {
            get
            {
                if (!_material)
                {
                    _material = new Material(Shader);
                    _material.hideFlags = HideFlags.HideAndDontSave;
                }

                return _material;
            }
        }

        private void OnRenderImage(RenderTexture sourceTexture, RenderTexture destTexture)
        {
            if (Shader)
            {
                sourceTexture.filterMode = FilterMode.Bilinear;

                // Shifting by two quarters each side, e.g. 1920x1080 gives 480x270.
                RenderTexture halfTexture1 = RenderTexture.GetTemporary(sourceTexture.width >> 2, sourceTexture.height >> 2, 0);
                halfTexture1.filterMode = FilterMode.Bilinear;

                RenderTexture halfTexture2 = RenderTexture.GetTemporary(
                    sourceTexture.width >> 2, sourceTexture.height >> 2, 0, sourceTexture.format);
                halfTexture2.filterMode = FilterMode.Bilinear;
                // ClearWithSkybox fills the active render target, so halfTexture2 must be made
                // active first; it uses Camera.main, not the attached camera.
                RenderTexture.active = halfTexture2;
                GL.ClearWithSkybox(false, Camera.main);

                Material.SetTexture("_Skybox", halfTexture2);
                Material.SetVector("_SunThreshold", SunThreshold);
                GraphicsWrapper.Blit(sourceTexture, halfTexture1, Material, 0);

                Material.SetVector("_BlurRadius", new Vector2(1.0f / 768.0f, 1.0f / 768.0f));
                Vector3 pos = Camera.main.WorldToViewportPoint(SunTransform.position);
                Material.SetVector("_SunPosition", pos);

                RenderTexture halfTexture3 = RenderTexture.GetTemporary(halfTexture1.width, halfTexture1.height, 0);
                halfTexture3.filterMode = FilterMode.Bilinear;
                GraphicsWrapper.Blit(halfTexture1, halfTexture3, Material, 1);
                Material.SetVector("_BlurRadius", new Vector2(5.0f / 768.0f, 5.0f / 768.0f));
                // The second pass reads halfTexture3 and writes back into halfTexture1 with five
                // times the radius, so halfTexture1 holds the result of both passes.
                GraphicsWrapper.Blit(halfTexture3, halfTexture1, Material, 1);

                // A negative viewport z means the sun is behind the camera, so the shaft colour is
                // set to zero.
                if (pos.z >= 0.0f)
                {
                    Material.SetVector("_SunColor", SunColor * SunShaftIntensity);
                }
                else
                {
                    Material.SetVector("_SunColor", Vector4.zero);
                }

                // _Skybox is rebound from the cleared skybox texture to the blurred result before
                // the final pass.
                Material.SetTexture("_Skybox", halfTexture1);
                GraphicsWrapper.Blit(sourceTexture, destTexture, Material, 2);

                RenderTexture.ReleaseTemporary(halfTexture1);
                RenderTexture.ReleaseTemporary(halfTexture2);
                RenderTexture.ReleaseTemporary(halfTexture3);
            }
            else
            {
                GraphicsWrapper.Blit(sourceTexture, destTexture);
            }
        }
    }
}
