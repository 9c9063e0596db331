/*
 * Moves a RectTransform in from a screen notch during landscape play. Awake records the rect's
 * starting offsets and position, or disables the component when both safe insets are zero or the
 * object has no RectTransform. Update then reapplies the layout every frame from those stored
 * values, so repeated calls don't accumulate. DetectMode chooses between stretching the rect
 * inward on both sides and shifting it toward one side.
 */
using Assets.Scripts.Common;
using Common;
using UnityEngine;
// ReSharper disable PossibleNullReferenceException

#pragma warning disable 0109

namespace UI
{
    [ExecuteInEditMode]
    public class SafeArea : MonoBehaviour
    {
        private enum ModeE
        {
            BothSides,
            OneSide
        }

        public const int DEFAULT_CUTOUT = 95;
        [SerializeField]
        private int _left;
        [SerializeField]
        private int _right;
        [SerializeField]
        private bool _offsetForBothSides;
        private RectTransform _rect;
        private float _initialSizeDeltaX;
        private float _initialAnchoredPosX;
        private float _initialLeft;
        private float _initialRight;
        public const string ID_X_1 = "iPhone10,3";
        public const string ID_X_2 = "iPhone10,6";
        public const string ID_XR = "iPhone11,8";
        public const string ID_XS = "iPhone11,2";
        public const string ID_XS_MAX_1 = "iPhone11,4";
        public const string ID_XS_MAX_2 = "iPhone11,6";

        /// <summary>
        /// Inset from the larger of the first two safe inset values, less DEFAULT_CUTOUT. With
        /// _left 20 and insets 120 and 0 this gives 20 + 120 - 95 = 45, and it goes negative when
        /// the notch is smaller than the constant.
        /// </summary>
        public int Left
        {
            get
            {
                int[] safeInsets = AndroidUtils.GetSafeInsets();
                int notch = Mathf.Max(safeInsets[0], safeInsets[1]);
                return _left + notch - DEFAULT_CUTOUT;
            }
        }

        public int Right
        {
            get
            {
                int[] safeInsets = AndroidUtils.GetSafeInsets();
                int notch = Mathf.Max(safeInsets[0], safeInsets[1]);
                return _right + notch - DEFAULT_CUTOUT;
            }
        }

        private void Update()
        {
            UpdateView();
        }

        private void Awake()
        {
            // In the editor outside play mode nothing is measured or moved; UpdateView has the
            // same guard.
            if (!Application.isPlaying)
                return;

            int[] safeInsets = AndroidUtils.GetSafeInsets();
            if (safeInsets[0] == 0 && safeInsets[1] == 0)
            {
                enabled = false;
                return;
            }

            _rect = transform as RectTransform;
            if (_rect == null)
            {
                enabled = false;
                return;
            }

            // These starting values are the base every later UpdateView adds to, so they must be
            // captured before the first change.
            _initialSizeDeltaX = _rect.sizeDelta.x;
            _initialAnchoredPosX = _rect.anchoredPosition.x;
            _initialLeft = _rect.offsetMin.x;
            _initialRight = _rect.offsetMax.x;
            UpdateView();
        }

        private void UpdateView()
        {
            if (!Application.isPlaying)
                return;

            ModeE mode = DetectMode();
            ScreenOrientation current = Screen.orientation;

            switch (mode)
            {
                case ModeE.BothSides:
                    // LandscapeRight swaps which inset goes to which edge; portrait and other
                    // orientations leave the rect unchanged.
                    if (current == ScreenOrientation.Landscape)
                    {
                        _rect.offsetMin = _rect.offsetMin.ChangeX(_initialLeft + Left);
                        // Subtracting from offsetMax.x moves the right edge left, inward.
                        _rect.offsetMax = _rect.offsetMax.ChangeX(_initialRight - Right);
                    }
                    else if (current == ScreenOrientation.LandscapeRight)
                    {
                        _rect.offsetMin = _rect.offsetMin.ChangeX(_initialLeft + Right);
                        _rect.offsetMax = _rect.offsetMax.ChangeX(_initialRight - Left);
                    }

                    break;
                case ModeE.OneSide:
                    if (current == ScreenOrientation.Landscape)
                    {
                        // One-side mode keeps the size and moves the whole rect right by Left, or
                        // left by Right in LandscapeRight.
                        _rect.anchoredPosition = _rect.anchoredPosition.ChangeX(_initialAnchoredPosX + Left);
                    }
                    else if (current == ScreenOrientation.LandscapeRight)
                    {
                        _rect.anchoredPosition = _rect.anchoredPosition.ChangeX(_initialAnchoredPosX - Right);
                    }

                    break;
            }
        }

        private ModeE DetectMode()
        {
            var result = ModeE.OneSide;
            _rect = transform as RectTransform;

            if (_rect == null)
            {
                return result;
            }

            // Both-sides mode needs the flag and anchors stretched over the whole parent, from
            // (0,0) to (1,1); any other anchoring falls back to shifting.
            if (_offsetForBothSides)
            {
                if (Mathf.Approximately(_rect.anchorMin.x, 0))
                {
                    if (Mathf.Approximately(_rect.anchorMin.y, 0))
                    {
                        if (Mathf.Approximately(_rect.anchorMax.x, 1))
                        {
                            if (Mathf.Approximately(_rect.anchorMax.y, 1))
                            {
                                result = ModeE.BothSides;
                            }
                        }
                    }
                }
            }

            return result;
        }
    }
}
