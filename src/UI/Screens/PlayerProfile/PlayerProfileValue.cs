/*
 * Shows a current value against a recommended one. A green arrow appears when the value is above
 * the recommendation, a red one when below, and neither when they are equal; 120 against 100 shows
 * green.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.PlayerProfile
{
    public class PlayerProfileValue : MonoBehaviour
    {
        [SerializeField]private GameObject _greenArrow;
        [SerializeField]private GameObject _redArrow;
        [SerializeField]private Text _currentValue;
        [SerializeField]private Text _recommendValue;

        private Animator _textAnimator;

        public void Init(int value, int recommendValue)
        {
            _currentValue.text = value.ToString();
            _recommendValue.text = recommendValue.ToString();
            _greenArrow.SetActive(value > recommendValue);

            // The Animator is searched among the children on the first call and cached. The isHigh
            // flag is set only when one is found.
            _textAnimator = _textAnimator ?? (_textAnimator = GetComponentInChildren<Animator>());
            if (_textAnimator != null)
            {
                _textAnimator.SetBool("isHigh", value > recommendValue);
            }
        
            _redArrow.SetActive(value < recommendValue);
        }
    }
}
