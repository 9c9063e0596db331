/*
 * Displays one helicopter stat as a number plus a bar whose width is a fraction of its parent's
 * width. When the object is active the bar updates at once; otherwise the new fraction waits until
 * OnEnable starts the coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.NewItems
{
    public class HelicopterPropety : MonoBehaviour
    {
        [SerializeField] Text _valueLabel;
        [SerializeField] Image _progressBar;

        bool _updateOnEnable;
        float _normalizedValue;

        public void UpdateView(int value, float normalizedValue)
        {
            _valueLabel.text = value.ToString();
            _normalizedValue = normalizedValue;
            
            if (gameObject.activeInHierarchy)
            {
                OnEnable();
            }
            else
            {
                _updateOnEnable = true;
            }
        }

        void OnEnable()
        {
            _updateOnEnable = false;
            // Each enable starts a fresh resize using the most recent fraction.
            StartCoroutine(DelayedUpdateValue(_normalizedValue));
        }

        IEnumerator DelayedUpdateValue(float normalizedValue)
        {
            // Waiting until the end of the frame lets layout settle the parent's width before it
            // is read.
            yield return new WaitForEndOfFrame();
            
            var background = _progressBar.transform.parent.GetComponent<RectTransform>();
            if (background == null)
            {
                yield break;
            }

            // For example, a 200-wide background with 0.5 gives a bar 100 wide.
            var width = background.rect.width * normalizedValue;
            _progressBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        }
    }
}
