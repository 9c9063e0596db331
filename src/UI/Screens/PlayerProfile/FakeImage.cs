/*
 * Copies the sprite of the referenced Image onto the Image on this object in every LateUpdate, so
 * the copy follows sprite changes made earlier in the frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.PlayerProfile
{
    [RequireComponent(typeof(Image))]
    public class FakeImage : MonoBehaviour
    {
        [SerializeField]
        private Image _mainValue;

        private Image _fakeValue;

        private void Awake()
        {
            _fakeValue = GetComponent<Image>();
        }

        private void LateUpdate ()
	    {
            SetImage();
	    }

        private Image GetFakeImage()
        {
            // The lazy lookup lets SetImage work even if it is called before Awake has run.
            return _fakeValue != null ? _fakeValue : (_fakeValue = GetComponent<Image>());
        }

        public void SetImage()
        {
            var fakeTarget = GetFakeImage();
            if (_mainValue.sprite != fakeTarget.sprite)
            {
                fakeTarget.sprite = _mainValue.sprite;
            }
        }
    }
}
