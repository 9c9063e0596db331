/*
 * Copies a letter's title and body text into two UI labels when Init is called; nothing updates
 * them afterwards.
 */
using ServerSide.UserInfoComponents;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Mail {
    public class LetterText : MonoBehaviour {
        [SerializeField]
        private Text _titleLabel;

        [SerializeField]
        private Text _textLabel;

        public void Init(Letter letter) {
            _titleLabel.text = letter.Title;
            _textLabel.text = letter.Text;
        }
    }
}
