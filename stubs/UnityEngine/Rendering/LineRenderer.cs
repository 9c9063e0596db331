// Stand-in for the engine's UnityEngine.LineRenderer: keeps its points and style.
using System;

namespace UnityEngine
{
    public sealed class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[2] { Vector3.zero, new Vector3(0f, 0f, 1f) };
        private Gradient _colorGradient = new Gradient();

        public int positionCount
        {
            get { return _positions.Length; }
            set
            {
                Vector3[] positions = new Vector3[Math.Max(0, value)];
                Array.Copy(_positions, positions, Math.Min(_positions.Length, positions.Length));
                _positions = positions;
            }
        }

        public void SetVertexCount(int count)
        {
            positionCount = count;
        }

        public void SetPosition(int index, Vector3 position)
        {
            _positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return _positions[index];
        }

        public void SetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, _positions.Length);
            Array.Copy(positions, _positions, n);
        }

        public float startWidth { get; set; } = 1f;

        public float endWidth { get; set; } = 1f;

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }

        public Gradient colorGradient
        {
            // The getter returns the stored gradient itself, so edits to it change the line, while
            // Unity returns a copy that must be assigned back.
            get { return _colorGradient; }
            set { _colorGradient = value ?? new Gradient(); }
        }

        public Color startColor
        {
            get { return _colorGradient.Evaluate(0f); }
            set
            {
                GradientColorKey[] colors = _colorGradient.colorKeys;
                GradientAlphaKey[] alphas = _colorGradient.alphaKeys;
                colors[0] = new GradientColorKey(value, colors[0].time);
                alphas[0] = new GradientAlphaKey(value.a, alphas[0].time);
                _colorGradient.SetKeys(colors, alphas);
            }
        }

        public Color endColor
        {
            get { return _colorGradient.Evaluate(1f); }
            set
            {
                GradientColorKey[] colors = _colorGradient.colorKeys;
                GradientAlphaKey[] alphas = _colorGradient.alphaKeys;
                colors[colors.Length - 1] = new GradientColorKey(value, colors[colors.Length - 1].time);
                alphas[alphas.Length - 1] = new GradientAlphaKey(value.a, alphas[alphas.Length - 1].time);
                _colorGradient.SetKeys(colors, alphas);
            }
        }
    }
}
