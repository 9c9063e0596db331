// Stand-in for the engine's UnityEngine.Graphics: sets the active render target; draws nothing.
namespace UnityEngine
{
    public class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            RenderTexture.active = dest;
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            RenderTexture.active = dest;
        }

        public static void Blit(Texture source, Material mat, int pass)
        {
            RenderTexture.active = null;
        }

        public static void SetRenderTarget(RenderTexture rt)
        {
            RenderTexture.active = rt;
        }

        /// <summary>
        /// This leaves RenderTexture.active unchanged, whereas Unity makes these buffers the render
        /// target.
        /// </summary>
        public static void SetRenderTarget(RenderBuffer colorBuffer, RenderBuffer depthBuffer)
        {
        }
    }
}
