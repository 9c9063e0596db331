/*
 * Shows the current frame count plus the windowed and all-time minimum and maximum in UI text,
 * refreshed whenever the counter pushes a new per-second value. It subscribes in OnEnable and
 * unsubscribes in OnDisable, so the texts do not change while the view is disabled. The reset
 * button clears both the stored extremes and the counter's buffer.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Tools.FXPerformance
{
    public class FpsStatsView : MonoBehaviour
    {
        private int _max = Int32.MinValue;
        private int _currentMax = Int32.MinValue;
        private int _min = Int32.MaxValue;
        private int _currentMin = Int32.MaxValue;
        [SerializeField]
        private Canvas _root;
        [SerializeField]
        private FpsCounterCore _fpsCounterCore;
        [SerializeField]
        private Text _currentFpsText;
        [SerializeField]
        private Text _minFpsText;
        [SerializeField]
        private Text _maxFpsText;
        [SerializeField]
        private Button _resetButton;

        void OnEnable()
        {
            _fpsCounterCore.Framerates.OnPush += FrameratesOnOnPush;
            // Clearing listeners first stops repeated enabling from registering the click handler
            // more than once.
            _resetButton.onClick.RemoveAllListeners();
            _resetButton.onClick.AddListener(OnResetClick);
        }

        void OnDisable()
        {
            _fpsCounterCore.Framerates.OnPush -= FrameratesOnOnPush;
        }

        private void FrameratesOnOnPush(int currentValue)
        {
            _currentFpsText.text = Assets.Scripts.Common.Utils.F("Current FPS: {0}", currentValue);

            int minIdx;
            int maxIdx;
            // The windowed values cover the whole buffer; MinMax leaves zero slots out of the
            // minimum.
            _fpsCounterCore.Framerates.MinMax(out _currentMin, out minIdx, out _currentMax, out maxIdx);
            // Example: windows reporting 55 and then 48 drive _min to 48, and it stays there until
            // reset.
            if (_currentMin < _min)
            {
                _min = _currentMin;
            }

            if (_currentMax > _max)
            {
                _max = _currentMax;
            }
            _minFpsText.text = Assets.Scripts.Common.Utils.F("Current Min/Min FPS: {0}/{1}", _currentMin, _min);
            _maxFpsText.text = Assets.Scripts.Common.Utils.F("Current Max/Max FPS: {0}/{1}", _currentMax, _max);
        }

        private void OnResetClick()
        {
            _max = Int32.MinValue;
            _currentMax = Int32.MinValue;
            _min = Int32.MaxValue;
            _currentMin = Int32.MaxValue;
            // After clearing, the next push starts a fresh window containing only that value.
            _fpsCounterCore.Framerates.Clear();
        }

        private void Update()
        {
            // This is checked every frame, so holding three or more fingers toggles the panel on
            // each frame they stay down.
            if (Input.touchCount > 2)
            {
                _root.gameObject.SetActive(!_root.gameObject.activeSelf);
            }
        }
    }
}
