/*
 * Fills a progress bar by moving RectTransform anchors: each foreground's right anchor goes to the
 * progress fraction, and each slider is pinned to that point. ExecuteInEditMode and OnValidate
 * make inspector edits show at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI.Screens.SplashScreen
{
    [ExecuteInEditMode]
    public class SplashScreenProgressBar : MonoBehaviour
    {
        [SerializeField] private List<RectTransform> _foregrounds;
        [SerializeField] private List<RectTransform> _sliders;
        [SerializeField, Range(0f, 1f)] private float _progress;

        public float Progress
        {
            get { return _progress; }
            set
            {
                // Out-of-range values are clamped before anchors move, so 1.3 becomes 1 and -0.2
                // becomes 0.
                _progress = Mathf.Clamp01(value);
                UpdateProgress(_progress);
            }
        }

        private void OnValidate()
        {
            UpdateProgress(_progress);
        }

        private void UpdateProgress(float progress)
        {
            if (_foregrounds != null)
            {
                for (int i = 0, count = _foregrounds.Count; i < count; i++)
                {
                    var foreground = _foregrounds[i];
                    if (foreground != null)
                        foreground.anchorMax = new Vector2(progress, foreground.anchorMax.y);
                }
            }
            if (_sliders != null)
            {
                for (int i = 0, count = _sliders.Count; i < count; i++)
                {
                    var slider = _sliders[i];
                    if (slider != null)
                    {
                        slider.anchorMin = new Vector2(progress, slider.anchorMin.y);
                        // Collapses both anchors to one point at x = progress, keeping the
                        // anchorMin y.
                        slider.anchorMax = slider.anchorMin;
                    }
                }
            }
        }
    }
}
