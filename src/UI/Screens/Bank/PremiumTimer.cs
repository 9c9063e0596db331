/*
 * Every frame, writes the premium time left as a days timer string. It goes through the label's
 * SetPhrase component when there is one, and into the label text directly otherwise.
 */
using Assets.Scripts.Common;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Bank {
    public class PremiumTimer : MonoBehaviour {
        [SerializeField]
        private Text _label;

        private SetPhrase _setPhrase;

        private void Awake()
        {
            // Looked up once. When the label has no SetPhrase, Update falls back to writing the
            // plain string.
            _setPhrase = _label.GetComponent<SetPhrase>();
        }

        private void Update()
        {
            string timeLeft = UserInfo.GetUserInfo().Bank.Premium.TimeLeft.ToDaysTimerString();

            if (_setPhrase != null)
            {
                _setPhrase.UpdatePhrase(timeLeft);
            }
            else
            {
                _label.text = timeLeft;
            }
        }
    }
}
