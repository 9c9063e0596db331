// Stand-in for the engine's UnityEngine.RenderTexture: holds its description; nothing is drawn into it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_pool = new List<RenderTexture>();

        private bool _created;

        public RenderTexture(int width, int height, int depth)
            : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
            : this(width, height, depth, format, RenderTextureReadWrite.Default)
        {
        }

        /// <summary>
        /// readWrite is ignored, so no sRGB choice is kept, unlike Unity, which records it.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            base.width = width;
            base.height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }

        public int antiAliasing { get; set; } = 1;

        public bool useMipMap { get; set; }

        public bool autoGenerateMips { get; set; } = true;

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Always reports success and allocates nothing, whereas Unity's Create can fail and return
        /// false.
        /// </summary>
        public bool Create()
        {
            _created = true;
            return true;
        }

        public void Release()
        {
            _created = false;
        }

        public bool IsCreated()
        {
            return _created;
        }

        public void DiscardContents(bool discardColor, bool discardDepth)
        {
        }

        public RenderBuffer colorBuffer
        {
            get { return new RenderBuffer(); }
        }

        public RenderBuffer depthBuffer
        {
            get { return new RenderBuffer(); }
        }

        public static RenderTexture GetTemporary(int width, int height)
        {
            return GetTemporary(width, height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default, 1);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            // Reuse does not match on readWrite, and pooled textures stay until reused, whereas
            // Unity also matches readWrite and frees unused temporaries after a few frames.
            for (int i = 0; i < s_pool.Count; i++)
            {
                RenderTexture rt = s_pool[i];
                if (rt != null && rt.width == width && rt.height == height && rt.depth == depthBuffer && rt.format == format && rt.antiAliasing == antiAliasing)
                {
                    s_pool.RemoveAt(i);
                    return rt;
                }
            }
            RenderTexture created = new RenderTexture(width, height, depthBuffer, format, readWrite);
            created.antiAliasing = antiAliasing;
            created.Create();
            return created;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !s_pool.Contains(temp))
            {
                s_pool.Add(temp);
            }
        }
    }
}
