/*
 * Points a camera at a pooled render texture sized for a RawImage and shows it there. The texture
 * is shrunk when the screen is smaller than the canvas reference resolution.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public static class CameraTools
    {
        public static RenderTexture CreateRenderTexture(Camera camera, RawImage rawImage)
        {
            Vector2 size = GetSize(rawImage);

            RenderTexture texture = Singleton<Common.TexturesPool>.Instance.GetTexture(size);

            camera.enabled = true;
            camera.targetTexture = texture;
            rawImage.texture = texture;

            CanvasGroup canvasGroup = rawImage.GetComponent<CanvasGroup>();

            if (canvasGroup)
            {
                canvasGroup.alpha = 1;
            }

            return texture;
        }

        public static Vector2 GetSize(RawImage rawImage)
        {
            float aspectRatio = rawImage.rectTransform.rect.height / rawImage.rectTransform.rect.width;

            float width = rawImage.rectTransform.rect.width;

            Vector2 resolution = QualitySettingsController.GetResolution(true);

            Vector2 referenceResolution = rawImage.GetComponentInParent<CanvasScaler>().referenceResolution;

            // Scale is capped at 1, so the texture never exceeds the rect's own size. Example: a
            // 400x200 rect, a 960x540 resolution and a 1920x1080 reference give scale 0.5 and size
            // 200x100.
            float scale = Mathf.Min(Math.Min(resolution.x / referenceResolution.x, resolution.y / referenceResolution.y), 1f);

            Vector2 size = new Vector2(width * scale, width * scale * aspectRatio);
            return size;
        }
    }
}
