/*
 * Static pass-throughs to Unity's Graphics.Blit and RenderTexture calls, so image effects reach
 * these APIs through one class.
 */
using UnityEngine;

/// <summary>
/// One place for the render texture calls of the image effects.
/// </summary>
public static class GraphicsWrapper
{
    public static void Blit(Texture source, RenderTexture dest)
    {
        Graphics.Blit(source, dest);
    }

    public static void Blit(Texture source, Material material, int pass)
    {
        Graphics.Blit(source, material, pass);
    }

    /// <summary>
    /// The default pass of -1 makes Unity draw every pass of the material.
    /// </summary>
    public static void Blit(Texture source, RenderTexture dest, Material material, int pass = -1)
    {
        Graphics.Blit(source, dest, material, pass);
    }

    public static RenderTexture CreateRenderTexture(int width, int height, int depth)
    {
        // The texture is only described here; Unity allocates it on the GPU when it is first used
        // or created.
        return new RenderTexture(width, height, depth);
    }

    public static RenderTexture CreateRenderTexture(int width, int height, int depth, RenderTextureFormat format)
    {
        return new RenderTexture(width, height, depth, format);
    }

    public static void ReleaseWrapper(RenderTexture texture)
    {
        texture.Release();
    }

    public static void DiscardContentsWrapper(RenderTexture texture, bool discardDepth = true)
    {
        // Colour contents are always discarded; only discarding depth is optional.
        texture.DiscardContents(true, discardDepth);
    }
}
