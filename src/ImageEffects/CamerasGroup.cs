/*
 * Serializable group of cameras that CameraManager configures. Initialize creates a shared render
 * texture when the group has several cameras, or one camera with an active image effect, or is
 * marked downscalable. It then gives that texture and a last-camera flag to each
 * CameraWithEffects. If no texture is created, the cameras receive whatever texture the group
 * already holds, which is null before the first one exists. Destroy releases the texture.
 */
using System;
using System.Linq;
using UI;
using UnityEngine;

namespace ImageEffects
{
    [Serializable]
    public class CamerasGroup
    {
        public CameraWithEffects[] Cameras;
        public bool IsDownscalable;

        private RenderTexture _sharedTexture;

        public void Initialize(bool isLastGroup)
        {
            if (HasManyCamerasOrHasPostEffects() || IsDownscalable)
            {
                CreateSharedTexture();
            }
            // Cameras must not be empty; an empty array throws here.
            CameraWithEffects lastCamera = Cameras[Cameras.Length - 1];
            foreach (CameraWithEffects camera in Cameras)
            {
                camera.Initialize(_sharedTexture, lastCamera == camera);
            }
        }

        public void Destroy()
        {
            if (_sharedTexture != null)
            {
                GraphicsWrapper.ReleaseWrapper(_sharedTexture);
            }
        }

        private bool HasManyCamerasOrHasPostEffects()
        {
            return Cameras.Length > 1 || (Cameras.Length == 1 && Cameras[0].GetComponents<ImageEffect>().Any(ef => ef.isActiveAndEnabled));
        }

        private void CreateSharedTexture()
        {
            // Releasing the old texture first stops repeated initialization, such as on a quality
            // update, from leaking it.
            if (_sharedTexture != null)
            {
                GraphicsWrapper.ReleaseWrapper(_sharedTexture);
            }
            Vector2 resolution = QualitySettingsController.GetResolution(IsDownscalable);
            int width = (int)resolution.x;
            int height = (int)resolution.y;
            const int depth = 24;
            _sharedTexture = GraphicsWrapper.CreateRenderTexture(width, height, depth);
            _sharedTexture.autoGenerateMips = false;
            _sharedTexture.useMipMap = false;
        }
    }
}
