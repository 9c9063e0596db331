// Stand-in for the engine's UnityEngine.Rendering.SphericalHarmonicsL2: 3 colour channels x 9 coefficients.
using System;

namespace UnityEngine.Rendering
{
    public struct SphericalHarmonicsL2 : IEquatable<SphericalHarmonicsL2>
    {
        private float[] _c;

        private float[] Coefficients
        {
            get
            {
                if (_c == null) _c = new float[27];
                return _c;
            }
        }

        public float this[int rgb, int coefficient]
        {
            get
            {
                if (rgb < 0 || rgb > 2 || coefficient < 0 || coefficient > 8) throw new IndexOutOfRangeException("Invalid index!");
                return _c == null ? 0f : _c[rgb * 9 + coefficient];
            }
            set
            {
                if (rgb < 0 || rgb > 2 || coefficient < 0 || coefficient > 8) throw new IndexOutOfRangeException("Invalid index!");
                float[] c = (float[])Coefficients.Clone();
                c[rgb * 9 + coefficient] = value;
                _c = c;
            }
        }

        // Projects a distant light onto the 9 coefficients, convolved with the cosine lobe (Sloan's normalization).
        public void AddDirectionalLight(Vector3 direction, Color color, float intensity)
        {
            Color c = color * (2.0f * intensity);
            Vector3 d = direction.normalized;
            float[] basis =
            {
                0.282095f,
                0.488603f * d.y,
                0.488603f * d.z,
                0.488603f * d.x,
                1.092548f * d.x * d.y,
                1.092548f * d.y * d.z,
                0.315392f * (3f * d.z * d.z - 1f),
                1.092548f * d.x * d.z,
                0.546274f * (d.x * d.x - d.y * d.y)
            };
            float[] convolution = { 1f, 2f / 3f, 2f / 3f, 2f / 3f, 0.25f, 0.25f, 0.25f, 0.25f, 0.25f };
            const float norm = 16f / 17f;
            float[] k = (float[])Coefficients.Clone();
            for (int i = 0; i < 9; i++)
            {
                float w = basis[i] * convolution[i] * norm;
                k[i] += c.r * w;
                k[9 + i] += c.g * w;
                k[18 + i] += c.b * w;
            }
            _c = k;
        }

        public static SphericalHarmonicsL2 operator *(SphericalHarmonicsL2 lhs, float rhs)
        {
            SphericalHarmonicsL2 r = new SphericalHarmonicsL2();
            r._c = new float[27];
            for (int i = 0; i < 27; i++) r._c[i] = (lhs._c == null ? 0f : lhs._c[i]) * rhs;
            return r;
        }

        public static SphericalHarmonicsL2 operator +(SphericalHarmonicsL2 lhs, SphericalHarmonicsL2 rhs)
        {
            SphericalHarmonicsL2 r = new SphericalHarmonicsL2();
            r._c = new float[27];
            for (int i = 0; i < 27; i++) r._c[i] = (lhs._c == null ? 0f : lhs._c[i]) + (rhs._c == null ? 0f : rhs._c[i]);
            return r;
        }

        public static bool operator ==(SphericalHarmonicsL2 lhs, SphericalHarmonicsL2 rhs) { return lhs.Equals(rhs); }
        public static bool operator !=(SphericalHarmonicsL2 lhs, SphericalHarmonicsL2 rhs) { return !lhs.Equals(rhs); }

        public bool Equals(SphericalHarmonicsL2 other)
        {
            for (int i = 0; i < 27; i++)
            {
                float a = _c == null ? 0f : _c[i];
                float b = other._c == null ? 0f : other._c[i];
                if (a != b) return false;
            }
            return true;
        }

        public override bool Equals(object other)
        {
            return other is SphericalHarmonicsL2 && Equals((SphericalHarmonicsL2)other);
        }

        public override int GetHashCode()
        {
            int h = 17;
            for (int i = 0; i < 27; i++) h = h * 23 + (_c == null ? 0f : _c[i]).GetHashCode();
            return h;
        }
    }
}
