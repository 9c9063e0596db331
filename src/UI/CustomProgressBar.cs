/*
 * Draws progress by moving RectTransform anchors: each foreground's right anchor and each slider's
 * anchor point are placed at the progress fraction. It also runs in the editor, where OnValidate
 * applies the inspector value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    [ExecuteInEditMode]
    public class CustomProgressBar : MonoBehaviour
    {
        [SerializeField] private List<RectTransform> _foregrounds;
        [SerializeField] private List<RectTransform> _sliders;
        [SerializeField, Range(0f, 1f)] private float _progress;

        public float Progress
        {
            get { return _progress; }
            set
            {
                // Values are clamped to 0–1, so setting 1.3 stores and draws 1.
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
                    {
                        // Only the horizontal max anchor changes: at progress 0.25 the
                        // foreground's right edge anchors at a quarter of the parent's width.
                        foreground.anchorMax = new Vector2(progress, foreground.anchorMax.y);
                    }
                }
            }

            if (_sliders != null)
            {
                for (int i = 0, count = _sliders.Count; i < count; i++)
                {
                    var slider = _sliders[i];

                    if (slider != null)
                    {
                        // Both anchors collapse to one point, so each slider sits at the fill
                        // edge. Null lists and null entries are skipped.
                        slider.anchorMin = new Vector2(progress, slider.anchorMin.y);
                        slider.anchorMax = slider.anchorMin;
                    }
                }
            }
        }
    }
}
