using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Debug console error popup: a message with OK and Cancel buttons. Either button hides the
    /// popup and then runs its callback; Cancel is shown only when it has one.
    /// </summary>
    public class PopupController : MonoBehaviour
    {
        [SerializeField] private Text _message;
        [SerializeField] private Button _okButton;
        [SerializeField] private Button _cancelButton;

        public void SetMessage(string message)
        {
            _message.text = message;
        }

        public void SetupButtons(UnityAction okCallback, UnityAction cancelCallback)
        {
            SetupButton(_okButton, okCallback);
            SetupButton(_cancelButton, cancelCallback);
            _cancelButton.gameObject.SetActive(cancelCallback != null);
        }

        private void SetupButton(Button button, UnityAction callback)
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => gameObject.SetActive(false));
            if (callback != null)
            {
                button.onClick.AddListener(callback);
            }
        }
    }
}
