/*
 * Pools RenderTextures, each with a 24-bit depth buffer and no mipmaps, in two lists: _textures
 * holds free ones and _usedTextures holds those handed out. GetTexture caps the width at 2048
 * while keeping the aspect ratio, reuses a free texture within one pixel of the requested size or
 * creates a new one, and moves it to the used list. Release returns it to the free list and nulls
 * the caller's reference. Reserve pre-fills the free list, and Clear releases free textures, plus
 * used ones when asked.
 */
using UnityEngine;

using System.Collections.Generic;

namespace Common
{
    public class TexturesPool : Singleton<TexturesPool>
    {
        private const int MAX_TEXTURE_WIDTH = 2048;

        private const int PRECISION = 1;

        private List<RenderTexture> _textures = new List<RenderTexture>();
        private List<RenderTexture> _usedTextures = new List<RenderTexture>();

        public void Reserve(Vector2 size, int count = 1)
        {
            int width = Mathf.RoundToInt(size.x);
            int height = Mathf.RoundToInt(size.y);

            Normolize(ref width, ref height);

            for (int i = 0; i < count; i++)
            {
                _textures.Add(CreateTexture(width, height));
            }
        }

        public RenderTexture GetTexture(Vector2 size)
        {
            return GetTexture(Mathf.RoundToInt(size.x), Mathf.RoundToInt(size.y));
        }

        public RenderTexture GetTexture(int width, int height)
        {
            Normolize(ref width, ref height);

            // Find takes the first free texture whose width and height each differ by at most
            // PRECISION. For example, a request for 801x600 matches a pooled 800x600, so the
            // returned size can be one pixel off.
            RenderTexture texture = _textures.Find(candidate => Approximately(candidate.width, width) && Approximately(candidate.height, height));

            if (texture == null)
            {
                texture = CreateTexture(width, height);
            }
            else
            {
                _textures.Remove(texture);
            }

            // Both reused and new textures are tracked as used until they are released or removed.
            _usedTextures.Add(texture);

            return texture;
        }

        private bool Approximately(int left, int right)
        {
            return Mathf.Abs(left - right) <= PRECISION;
        }

        private RenderTexture CreateTexture(int width, int height)
        {
            var newTex = GraphicsWrapper.CreateRenderTexture(width, height, 24);
            newTex.useMipMap = false;
            newTex.autoGenerateMips = false;
            newTex.Create();

            return newTex;
        }

        private void Normolize(ref int width, ref int height)
        {
            if (width > MAX_TEXTURE_WIDTH)
            {
                // Only the width is capped. For example, 4096x1000 gives a scale of 0.5, so the
                // size becomes 2048x500. A height above 2048 with a small width is left unchanged.
                float twoThousandsScale = MAX_TEXTURE_WIDTH / (float)width;
                height = Mathf.RoundToInt(twoThousandsScale * height);
                width = MAX_TEXTURE_WIDTH;
            }
        }

        /// <summary>
        /// The texture leaves the used list without going back to the free list or being released,
        /// so the caller becomes responsible for it.
        /// </summary>
        public void RemoveUnsafe(RenderTexture texture)
        {
            if (texture != null)
            {
                _usedTextures.Remove(texture);
            }
        }

        public void Release(ref RenderTexture texture)
        {
            if (texture == null)
            {
                return;
            }

            // A texture this pool did not hand out is not added to the free list, but the caller's
            // reference is still cleared.
            if (_usedTextures.Remove(texture))
            {
                _textures.Add(texture);
            }

            texture = null;
        }

        public void Clear(bool clearUsed = false)
        {
            if (clearUsed)
            {
                foreach (var tex in _usedTextures)
                {
                    GraphicsExtentions.SafeReleaseTexture(tex, null);
                }

                _usedTextures.Clear();
            }

            // When clearUsed is false, textures still handed out stay tracked and only this
            // warning is logged.
            if (_usedTextures.Count > 0)
            {
                Debug.LogWarning("There are used textures in the pool");
            }

            foreach (var tex in _textures)
            {
                GraphicsExtentions.SafeReleaseTexture(tex, null);
            }

            _textures.Clear();
        }
    }
}
