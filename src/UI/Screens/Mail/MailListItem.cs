/*
 * Displays one letter in the mail list and keeps its highlight and unread look in an animator.
 * Selection works by broadcast: a click posts the letter Id under EVENT_ON_SELECTED. Every enabled
 * item compares that Id to its own, so only the matching item stays highlighted.
 */
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerSide.UserInfoComponents;
using BaseScene;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.Mail {
    [RequireComponent(typeof(Animator))]
    public class MailListItem : MonoBehaviour {
        public const string EVENT_ON_SELECTED = "MailListItem.EventOnSelected";

        [SerializeField]
        private Text _titleLabel;

        [SerializeField]
        private Text _dateLabel;
        
        public Letter Letter { get; private set; }

        private CompositeDisposable _subsriptions;
        private Animator _animator;

        private bool _isSelected;

        private void Awake() {
            _animator = GetComponent<Animator>();
        }

        public void Init(Letter letter, bool isSelected) {
            Letter = letter;
            _titleLabel.text = Letter.Title;
            var hideDate = !letter.HideExpirationDate;
            // The date label is shown only when the letter does not set HideExpirationDate.
            _dateLabel.gameObject.SetActive(hideDate);
            if (hideDate) {
                _dateLabel.text = Letter.DateStart.ToString("dd.MM.yyyy");
            }
        
            UpdateSelection(isSelected);
            // Drops the previous subscriptions first so repeated Init calls do not stack handlers.
            Utils.Dispose(_subsriptions);
            _subsriptions = new CompositeDisposable {
                CommandsStreams.Main.Subscribe<string>(EVENT_ON_SELECTED, selectedId => UpdateSelection(Letter.Id == selectedId)),
                letter.IsRead.Subscribe(OnLetterRead)
            };
            // Makes the animator apply the new parameters at once instead of on its next frame.
            _animator.Update(0);
        }

        private void OnEnable() {
            // Letter is cleared on disable, so this re-runs Init only when Init was called while
            // the item was inactive.
            if (Letter != null) {
                Init(Letter, _isSelected);
            }
        }

        private void OnDisable() {
            Utils.DisposeAndSetNull(ref _subsriptions);
            Letter = null;
        }

        private void UpdateSelection(bool isSelected) {
            _isSelected = isSelected;
            _animator.SetBool("isHighlighted", _isSelected);
        }

        private void OnLetterRead(bool isRead) {
            _animator.SetBool("isNew", !isRead);
        }

        [UsedImplicitly]
        public void OnClick() {
            if (!_isSelected) {
                CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", SoundManager.ActionE.MailSelect);
            }
            CommandsStreams.Main.OnNext(EVENT_ON_SELECTED, Letter.Id);
        }
    }
}
