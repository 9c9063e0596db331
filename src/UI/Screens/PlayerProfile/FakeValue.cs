/*
 * Copies another Text's string into the Text on this GameObject each LateUpdate, after other
 * updates have run that frame. Awake starts this Text out empty.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UI.Screens.PlayerProfile
{
    [RequireComponent(typeof(Text))]
    public class FakeValue : MonoBehaviour
    {
        [SerializeField, FormerlySerializedAs("_value")]
        private Text _mainValue;

        private Text _fakeValue;

        private void Awake()
        {
            _fakeValue = GetComponent<Text>();
            _fakeValue.text = string.Empty;
        }

        private void LateUpdate()
        {
            //Hack for align right.
            if (_mainValue.text.Length != _fakeValue.text.Length)
            {
                // The copy happens only when the lengths differ. A new string of the same length
                // is not copied.
                _fakeValue.text = _mainValue.text;
            }
        }
    }
}
