// Stand-in for the engine's UnityEngine.Gradient: colour and alpha keys blended linearly.
using System;

namespace UnityEngine
{
    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] _colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])_colorKeys.Clone(); }
            set { _colorKeys = Sorted(value); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])_alphaKeys.Clone(); }
            set { _alphaKeys = Sorted(value); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        /// <summary>
        /// Keys are always blended linearly, while the engine's Gradient also offers a Fixed mode
        /// that holds each key's colour until the next key.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color c = Color.white;
            if (_colorKeys.Length > 0)
            {
                int i = 0;
                while (i < _colorKeys.Length - 1 && time > _colorKeys[i + 1].time) i++;
                if (time <= _colorKeys[0].time) c = _colorKeys[0].color;
                else if (i >= _colorKeys.Length - 1) c = _colorKeys[_colorKeys.Length - 1].color;
                else
                {
                    GradientColorKey a = _colorKeys[i];
                    GradientColorKey b = _colorKeys[i + 1];
                    c = Color.Lerp(a.color, b.color, Mathf.InverseLerp(a.time, b.time, time));
                }
            }
            float alpha = 1f;
            if (_alphaKeys.Length > 0)
            {
                int i = 0;
                while (i < _alphaKeys.Length - 1 && time > _alphaKeys[i + 1].time) i++;
                if (time <= _alphaKeys[0].time) alpha = _alphaKeys[0].alpha;
                else if (i >= _alphaKeys.Length - 1) alpha = _alphaKeys[_alphaKeys.Length - 1].alpha;
                else
                {
                    GradientAlphaKey a = _alphaKeys[i];
                    GradientAlphaKey b = _alphaKeys[i + 1];
                    alpha = Mathf.Lerp(a.alpha, b.alpha, Mathf.InverseLerp(a.time, b.time, time));
                }
            }
            c.a = alpha;
            return c;
        }

        private static GradientColorKey[] Sorted(GradientColorKey[] keys)
        {
            GradientColorKey[] copy = keys != null ? (GradientColorKey[])keys.Clone() : new GradientColorKey[0];
            Array.Sort(copy, (x, y) => x.time.CompareTo(y.time));
            return copy;
        }

        private static GradientAlphaKey[] Sorted(GradientAlphaKey[] keys)
        {
            GradientAlphaKey[] copy = keys != null ? (GradientAlphaKey[])keys.Clone() : new GradientAlphaKey[0];
            Array.Sort(copy, (x, y) => x.time.CompareTo(y.time));
            return copy;
        }
    }
}
