/*
 * Draws a small FPS line graph in the top right of the screen, using immediate-mode GL after the
 * camera renders. Update samples the FPSCounter once every ELAPSED seconds of game time into a
 * rolling list of COUNT values. It then rescales the graph so the highest sample fills the box.
 * OnPostRender draws the box outline and joins the samples with lines. Without a counter, Start
 * fills no lists and Update does nothing.
 */
using System.Collections.Generic;
using ServerSide;
using ServerSide.Time;
using UnityEngine;
using UnityStandardAssets.Utility;

namespace Tools.FPSHistogram
{
    public class Histogram : MonoBehaviour
    {
        public const int COUNT = 50;
        public const float ELAPSED = 0.3f;

        public FPSCounter Counter;
        public Material Mat;

        private float _timer;
        /// <summary>
        /// Viewport units from GL.LoadOrtho, where 0 to 1 spans the screen: the box starts 78%
        /// across and 88% up, and is 20% wide and 10% tall.
        /// </summary>
        private readonly Rect _size = new Rect(0.78f, 0.88f, 0.2f, 0.1f);
        private readonly List<int> _fps = new List<int>();
        private readonly List<int> _data = new List<int>();
        private float _scale = 1f;

        void Start()
        {
            if (Counter == null)
            {
                Debug.LogError("Need to add component FPSCounter");
                return;
            }

            // Pre-filling with zeros gives the graph COUNT points from the start and gives
            // RemoveAt(0) in Update something to drop.
            for (var i = 0; i < COUNT; i++)
            {
                _fps.Add(0);
                _data.Add(0);
            }
        }

        public void OnPostRender()
        {
            if (!Mat)
            {
                Debug.LogError("Please Assign a material on the inspector");
                return;
            }
            GL.PushMatrix();
            Mat.SetPass(0);
            GL.LoadOrtho();
            // GL.LINES takes vertices in pairs, so each shared corner of the outline is sent
            // twice.
            GL.Begin(GL.LINES);

            GL.Color(Color.black);
            GL.Vertex(new Vector3(_size.x, _size.y, 0));
            GL.Vertex(new Vector3(_size.x, _size.y + _size.height, 0));

            GL.Vertex(new Vector3(_size.x, _size.y + _size.height, 0));
            GL.Vertex(new Vector3(_size.x + _size.width, _size.y + _size.height, 0));

            GL.Vertex(new Vector3(_size.x + _size.width, _size.y + _size.height, 0));
            GL.Vertex(new Vector3(_size.x + _size.width, _size.y, 0));

            GL.Vertex(new Vector3(_size.x + _size.width, _size.y, 0));
            GL.Vertex(new Vector3(_size.x, _size.y, 0));
           
            var w = _size.x;
            // With 50 samples there are 49 gaps, each 0.2 / 49 of the screen width.
            var dw = _size.width / (_data.Count - 1);
            GL.Color(Color.green);

            for (var i = 0; i < _data.Count - 1; i++)
            {
                GL.Vertex(new Vector3(w, GetHeight(_data[i]), 0));
                GL.Vertex(new Vector3(w + dw, GetHeight(_data[i + 1]), 0));
                w += dw;
            }

            GL.End();
            GL.PopMatrix();
        }

        private float GetHeight(int fps)
        {
            // Example: with a maximum of 60, _scale is 0.1 / 60, so a value of 30 sits halfway up
            // the box.
            return _size.y + fps * _scale;
        }

        private void Update()
        {
            if (Counter == null) return;

            // Counts down in game time. Once it reaches zero, one sample is taken and the timer
            // resets to ELAPSED.
            if (_timer > 0)
            {
                _timer -= GameTime.DeltaTime;
                return;
            }
            _timer = ELAPSED;

            var rate = Counter.GetCurrentFps();
          
            _data.RemoveAt(0);
            _data.Add(rate);
            var max = _data[0];
            for (var i = 1; i < _data.Count; i++)
            {
                if (max < _data[i])
                {
                    max = _data[i];
                }
            }
            // Mathf.Max with 1 avoids dividing by zero when every sample is 0.
            _scale = _size.height / Mathf.Max(max, 1);
        }
    }
}
