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

        public bool isReadable
        {
            get { return true; }
        }

        private static Texture2D Filled(Color color)
        {
            Texture2D t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            for (int i = 0; i < t._pixels.Length; i++)
            {
                t._pixels[i] = color;
            }
            return t;
        }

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

        public Color[] GetPixels()
        {
            return (Color[])_pixels.Clone();
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = GetPixel(x + i, y + j);
            return result;
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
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

        public bool Resize(int width, int height)
        {
            base.width = width;
            base.height = height;
            _pixels = new Color[Math.Max(0, width * height)];
            return true;
        }

        public bool LoadImage(byte[] data)
        {
            return LoadImage(data, false);
        }

        // Reads the size from a PNG header; pixels stay blank.
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != 0x50 || data[2] != 0x4E || data[3] != 0x47)
            {
                Resize(8, 8);
                return false;
            }
            int w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            int h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            Resize(w, h);
            return true;
        }

        public byte[] EncodeToPNG()
        {
            return new byte[0];
        }
    }
}
