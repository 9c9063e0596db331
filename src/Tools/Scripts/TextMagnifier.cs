/*
 * Keeps a UI Text's string in upper case. Awake converts it once, and Update converts it again
 * whenever the text differs from the last upper-cased value, such as after another script assigns
 * new text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tools.Scripts
{
    [RequireComponent(typeof(Text))]
    public class TextMagnifier : MonoBehaviour
    {
        private Text _target;
        private string _oldValue;
        
        private void Awake()
        {
            _target = GetComponent<Text>();

            ToUpper();
        }

        public void ToUpper()
        {
            _oldValue = _target.text.ToUpper();
            _target.text = _oldValue;
        }

        private void Update()
        {
            if (_oldValue != _target.text)
            {
                ToUpper();
            }
        }
    }
}
