using UnityEngine;

public static class GraphicsExtentions
{
    /// <summary>
    /// Detaches the texture from the camera that renders into it, then releases and destroys it.
    /// </summary>
    public static void SafeReleaseTexture(this RenderTexture texture, Camera camera = null)
    {
        if (texture == null)
            return;

        if (camera != null && camera.targetTexture == texture)
        {
            camera.targetTexture = null;
        }

        texture.Release();
        Object.Destroy(texture);
    }
}
