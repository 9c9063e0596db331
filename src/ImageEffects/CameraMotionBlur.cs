/*
 * Post-process for the attached camera that feeds two matrices to a motion-blur shader each frame:
 * the previous frame's view-projection matrix and the inverse of the current one. Start turns on
 * the camera's depth texture. With no shader assigned, the image is copied to the destination
 * unchanged.
 */
using UnityEngine;

namespace ImageEffects
{
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class CameraMotionBlur : MonoBehaviour
    {
        public Shader Shader;

        private Material _material;
        private Camera _camera;
        /// <summary>
        /// Starts as identity, so the first rendered frame is given an identity matrix in place of
        /// a real previous view.
        /// </summary>
        private Matrix4x4 _previousPV = Matrix4x4.identity;

        private void Start()
        {
            _camera = GetComponent<Camera>();
            _camera.depthTextureMode |= DepthTextureMode.Depth;
        }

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
                // The stored matrix must be sent before it is overwritten on the next line;
                // reversing the order would hand the shader the current matrix as the previous
                // one.
                Material.SetMatrix("_previousPV", _previousPV);
                _previousPV = GL.GetGPUProjectionMatrix(_camera.projectionMatrix, true) * _camera.worldToCameraMatrix;
                Material.SetMatrix("_currentPV", Matrix4x4.Inverse(_previousPV));
                GraphicsWrapper.Blit(sourceTexture, destTexture, Material, 0);
            }
            else
            {
                GraphicsWrapper.Blit(sourceTexture, destTexture);
            }
        }
    }
}
