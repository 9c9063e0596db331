/*
 * Sets the height of a background rect to the height of the language list plus a fixed 45 units,
 * one frame after the component is enabled.
 */
using System.Collections;
using Assets.Scripts.Common;
using UnityEngine;

namespace UI.Screens.Settings
{
    /// <summary>
    /// Подстраивает подложку под размер выбора языков.
    /// </summary>
    public class LanguageBackgroundSizeFitter : MonoBehaviour
    {
        private const int EMPTY_BACKGROUND_HEIGHT = 45;

        [SerializeField] private RectTransform _rectWithLanguageItems;
        [SerializeField] private RectTransform _rectBackground;

        private void OnEnable()
        {
            StartCoroutine(SetBackgroundHeight());
        }

        private IEnumerator SetBackgroundHeight()
        {
            // Waits one frame before it reads sizeDelta, so the height includes changes made to
            // the list in the frame of enabling.
            yield return null;

            // Example: a list 300 units high gives a background 345 units high.
            _rectBackground.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _rectWithLanguageItems.sizeDelta.y + EMPTY_BACKGROUND_HEIGHT);
        }
    }
}
