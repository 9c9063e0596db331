/*
 * Keeps a 120-sample moving average of frame rate in a ring buffer with a running sum. The
 * constructor fills every slot with the current frame's fps. Each UpdateAvgFps call converts a
 * delta time to fps, replaces the oldest sample and returns the mean.
 */
using UnityEngine;

namespace Tools.PerformanceStats
{
    public class AverageFPS
    {
        private const int FPS_FRAME_COUNT = 120;
        private const float INV_FPS_FRAME_COUNT = 1f / FPS_FRAME_COUNT;

        private readonly float[] _fpsBuffer = new float[FPS_FRAME_COUNT];
        private int _fpsBufferIdx;
        private float _fpsBufferSum;

        public AverageFPS()
        {
            _fpsBufferIdx = 0;
            Reset(Time.unscaledDeltaTime);
        }

        /// <summary>
        /// Only the constructor calls this; there is no public way to reseed the buffer.
        /// </summary>
        private void Reset(float unscaledDeltaTime)
        {
            var unscaledFps = 1f / unscaledDeltaTime;
            var unscaledFpsBufferSum = 0f;
            for (int i = 0, n = _fpsBuffer.Length; i < n; i++)
            {
                _fpsBuffer[i] = unscaledFps;
                unscaledFpsBufferSum += unscaledFps;
            }

            _fpsBufferSum = unscaledFpsBufferSum;
            _fpsBufferIdx = 0;
        }

        public float UpdateAvgFps(float unscaledDeltaTime)
        {
            var unscaledFps = 1f / unscaledDeltaTime;
            var oldIdx = _fpsBufferIdx;
            _fpsBufferIdx = (_fpsBufferIdx + 1) % _fpsBuffer.Length;
            // Adjusting the sum by the difference keeps each update constant-time: with all slots
            // at 60 (sum 7200), a delta of 0.02 (50 fps) gives 7190, and the method returns about
            // 59.92.
            _fpsBufferSum += unscaledFps - _fpsBuffer[oldIdx];
            _fpsBuffer[oldIdx] = unscaledFps;
            return _fpsBufferSum * INV_FPS_FRAME_COUNT;
        }

        public static float RoundedVal(float val)
        {
            return Mathf.Round(val * 10f) * 0.1f;
        }
    }
}
