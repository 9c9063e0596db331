/*
 * Draws the counter's last 100 per-second frame counts as a GL quad bar chart after the camera
 * renders. The newest bar sits at the right edge and older bars step to the left. Each pass
 * rereads MinMax from the buffer and scales the bars to the current maximum. The highest and
 * lowest bars get their own colors.
 */
using System;
using UnityEngine;

namespace Tools.FXPerformance
{
    public class FpsHistogram : MonoBehaviour
    {
        [SerializeField]
        private FpsCounterCore _fpsCounterCore;
        private Material _mat;
        [SerializeField]
        private Color _color = new Color(1f, 1f, 0f, 0.5f);
        [SerializeField]
        private Color _minColor = new Color(1f, 0f, 0f, 0.5f);
        [SerializeField]
        private Color _maxColor = new Color(0f, 1f, 0f, 0.5f);
        [SerializeField]
        private Color _backgroundColor = new Color(0.6f, 0.6f, 0.6f, 0.2f);
        private int _currentMax;
        private int _currentMin = Int32.MaxValue;
        [Tooltip("Bottom left anchor and size")]
        [SerializeField]
        private Rect _viewportRect = new Rect(0.95f, 0.7f, 0.45f, 0.25f);


        void Awake()
        {
            // The built-in Hidden/Internal-Colored shader lets GL.Color set the color of each bar.
            var shader = Shader.Find("Hidden/Internal-Colored");
            _mat = new Material(shader);
        }

        void OnPostRender()
        {

            GL.PushMatrix();
            _mat.SetPass(0);
            GL.LoadOrtho(); 
            GL.Begin(GL.QUADS);

            int minIndex;
            int maxIndex;
            _fpsCounterCore.Framerates.MinMax(out _currentMin, out minIndex, out _currentMax, out maxIndex);
            // Raising the maximum to at least 1 lets an all-zero buffer divide by 1 instead of 0.
            _currentMax = Mathf.Max(_currentMax, 1);

            GL.Color(_backgroundColor);
            DrawBar(_viewportRect.x, _viewportRect.y, _viewportRect.width, _viewportRect.height);

            var histogramWidth = _fpsCounterCore.Framerates.Capacity;

            for (var i = histogramWidth - 1; i >= 0; i--)
            {
                // MinMax reports internal array indices, so the logical index is converted before
                // it is compared with them.
                var colorIdx = _fpsCounterCore.Framerates.ToInternalIndex(i);
                GL.Color((colorIdx == maxIndex) ? _maxColor : ((colorIdx == minIndex) ? _minColor : _color));
                // Example: with capacity 100 and width 0.45, bar i is 0.0045 wide with its right
                // edge at x - 0.0045 * i. A count equal to the maximum fills the full 0.25 height.
                DrawBar(_viewportRect.x - _viewportRect.width * i / histogramWidth, _viewportRect.y, _viewportRect.width / histogramWidth, _viewportRect.height * _fpsCounterCore.Framerates[i] / _currentMax);
            }

            GL.End();
            GL.PopMatrix();
        }

        private void DrawBar(float posX, float posY, float width, float height)
        {
            // bottom left vertex
            GL.Vertex3(posX - width, posY, 0f);
            // top left vertex
            GL.Vertex3(posX - width, posY + height, 0f);
            // top right vertex
            GL.Vertex3(posX, posY + height, 0f);
            // bottom right vertex
            GL.Vertex3(posX, posY, 0f);
        }
    }
}
