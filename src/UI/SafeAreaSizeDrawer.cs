/*
 * Prints the parent RectTransform's size delta and anchored position to two decimals on a centered
 * best-fit Text every frame, as a live readout of the parent's layout.
 */
using Assets.Scripts.Common;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class SafeAreaSizeDrawer : MonoBehaviour
    {
        private Text _text;
        private RectTransform _safeArea;

        private void Awake()
        {
            _text = gameObject.GetComponentAlways<Text>();
            _text.alignment = TextAnchor.MiddleCenter;
            _text.resizeTextForBestFit = true;
            _safeArea = transform.parent.transform as RectTransform;
        }

        private void Update()
        {
            _text.text = Utils.F("sizeDelta: [{0:F2}, {1:F2}] anchoredPosition: [{2:F2}, {3:F2}]", _safeArea.sizeDelta.x,
                _safeArea.sizeDelta.y, _safeArea.anchoredPosition.x, _safeArea.anchoredPosition.y);
        }
    }
}
