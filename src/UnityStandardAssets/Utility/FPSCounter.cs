/*
 * Shows frames per second on the Text component of the same object, updated every half second of
 * real time.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityStandardAssets.Utility
{
    [RequireComponent(typeof(Text))]
    public class FPSCounter : MonoBehaviour
    {
        const float fpsMeasurePeriod = 0.5f;
        const string display = "{0} FPS";

        private int m_FpsAccumulator = 0;
        private float m_FpsNextPeriod = 0;
        private int m_CurrentFps;
        private Text m_Text;

        private void Start()
        {
            m_FpsNextPeriod = Time.realtimeSinceStartup + fpsMeasurePeriod;
            m_Text = GetComponent<Text>();
        }

        /// <summary>
        /// Counts frames and, every half second, turns the count into frames per second.
        /// </summary>
        private void Update()
        {
            m_FpsAccumulator++;
            if (Time.realtimeSinceStartup > m_FpsNextPeriod)
            {
                // Example: 31 frames counted in 0.5 seconds gives 62 FPS. The period check uses
                // unscaled real time, so changing the game time scale does not affect it.
                m_CurrentFps = (int)(m_FpsAccumulator / fpsMeasurePeriod);
                m_FpsAccumulator = 0;
                // Adds to the old deadline rather than to the current time, so the periods stay
                // aligned even when a frame overshoots.
                m_FpsNextPeriod += fpsMeasurePeriod;
                m_Text.text = string.Format(display, m_CurrentFps);
            }
        }

        public int GetCurrentFps()
        {
            return m_CurrentFps;
        }
    }
}
