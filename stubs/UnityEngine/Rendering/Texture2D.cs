// Stand-in for the engine's UnityEngine.Texture2D: keeps its pixels in memory.
using System;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private Color[] _pixels;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            base.width = width;
            base.height = height;
            format = textureFormat;
            _pixels = new Color[Math.Max(0, width * height)];
        }

        public TextureFormat format { get; private set; }

        public Color GetPixel(int x, int y)
        {
            if (_pixels.Length == 0) return Color.clear;
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return _pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            _pixels[y * width + x] = color;
        }

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < colors.Length && i < _pixels.Length; i++) _pixels[i] = colors[i];
        }

        /// <summary>
        /// In this stub the pixels stay unchanged, unlike Unity, which copies the rect from the
        /// active render target into the texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        /// <summary>
        /// This stub gives an empty array, unlike Unity, which returns the texture encoded as PNG.
        /// </summary>
        public byte[] EncodeToPNG()
        {
            return new byte[0];
        }
    }
}
