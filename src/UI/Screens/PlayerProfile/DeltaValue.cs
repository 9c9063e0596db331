/*
 * Shows a number rounded to a set count of decimals, with an optional localized suffix, on a main
 * label. It can also show a colored, signed difference between that number and a second one.
 * UpdateView(mainValue) shows the number alone and hides every object in _disableObjects.
 * UpdateView(mainValue, value) also works out the difference and shows those objects only when the
 * difference is not zero. The color depends on whether the change is an improvement, given
 * _lesserIsBetter. OnValidate fills _disableObjects in the editor with the delta and sign labels,
 * so those labels are hidden together with the rest.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UI.Screens.PlayerProfile
{
    public class DeltaValue : MonoBehaviour
    {
        [SerializeField]
        private Color _positiveSign = new Color(0.58f, 0.95f, 0.16f);
        [SerializeField]
        private Color _negativeSign = new Color(0.6f, 0.23f, 0.22f);
        [SerializeField]
        private Text _mainValue;
        [SerializeField]
        private Text _deltaValue;
        [SerializeField]
        private Text _sign;
        [SerializeField]
        private string _postfixPhrase;
        [SerializeField]
        private bool _lesserIsBetter;
        [Range(0, 10)]
        [SerializeField]
        private int _digitsAfterPoint;
        [SerializeField]
        private List<GameObject> _disableObjects;

        public bool IsLesserIsBetter { get { return _lesserIsBetter; } }

        public void UpdateView(float mainValue)
        {
            _mainValue.text = GetText(mainValue);
            // With no second value there is no difference to show, so every listed object is
            // hidden.
            _disableObjects.ForEach((item) =>
            {
                item.SetActive(false);
            });
        }

        public void SetMainLabelColor(Color color)
        {
            _mainValue.color = color;
        }

        public void UpdateView(float mainValue, float value)
        {
            _mainValue.text = GetText(mainValue);
            // Both sides are rounded before subtracting, so differences below the shown precision
            // disappear. With 1 digit, 2.04 and 2.02 both round to 2.0, the delta is 0 and nothing
            // is shown. 2.04 and 2.06 give 2.0 and 2.1, a delta of about 0.1.
            var delta = RoundValue(value) - RoundValue(mainValue);
            bool hasDelta = !Mathf.Approximately(Mathf.Abs(delta), 0);
            _disableObjects.ForEach((item) =>
            {
                item.SetActive(hasDelta);
            });
            if (hasDelta)
            {
                // Sets the color sense. With _lesserIsBetter false, a delta of +3 gives false ==
                // false, which is true, so the positive color is used. With _lesserIsBetter true,
                // the same +3 gives true == false, which is false, so the negative color is used.
                var isPositive = _lesserIsBetter == delta < 0;
                var color =  isPositive ? _positiveSign : _negativeSign;

                // If a separate sign label is assigned, the sign goes there in the same color.
                // Otherwise it is put in front of the delta text.
                string sign = String.Empty;
                if (_sign != null)
                {
                    _sign.color = color;
                    _sign.text = delta > 0 ? "+" : Utils.MINUS_CHAR;
                }
                else
                {
                    sign = delta > 0 ? "+" : Utils.MINUS_CHAR;
                }

                _deltaValue.color = color;
                // The absolute value is printed so the minus sign is not written twice.
                _deltaValue.text = sign + GetText(Mathf.Abs(delta));
            }
        }

        /// <summary>
        /// Editor callback that keeps _disableObjects holding the delta and sign labels. It also
        /// falls back to a Text on this same GameObject for the main label.
        /// </summary>
        private void OnValidate()
        {
            if(_deltaValue != null)
            {
                AddIfNoPresent(_deltaValue.gameObject);
            }

            if(_sign != null)
            {
                AddIfNoPresent(_sign.gameObject);
            }

            if(_mainValue == null)
            {
                _mainValue = GetComponent<Text>();
            }
        }

        void AddIfNoPresent(GameObject go)
        {
            if (!_disableObjects.Contains(go))
            {
                _disableObjects.Add(go);
            }
        }

        private float RoundValue(float value)
        {
            // Math.Round works on the double form of the float and uses its default midpoint rule,
            // rounding halves to even.
            return (float)System.Math.Round(value, _digitsAfterPoint);
        }

        private string GetText(float value)
        {
            // Text is built from the already rounded value. When _postfixPhrase is set, the phrase
            // that key maps to in storage is appended.
            string valueText = RoundValue(value).ToString();
            if (_postfixPhrase.IsNonEmpty())
            {
                valueText += GeneratorUtils.GetPhrase(Storage.GetStorage(), _postfixPhrase);
            }

            return valueText;
        }
    }
}
