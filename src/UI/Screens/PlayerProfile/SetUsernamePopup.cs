/*
 * Lets the player edit their username in a popup. On enable the input is capped at the configured
 * maximum length, the hint is refreshed and the field follows the current name. Every frame the
 * animator is told about focus, and it carries a flag whenever the text is not a valid name.
 * Confirming an unchanged name closes at once and an invalid one does nothing; otherwise a
 * SetNameCommand goes to the server, with a loader shown until its success or error callback. The
 * closed event is published on every disable.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using UI.Screens.FightPrepare.Coop;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Utils = Assets.Scripts.Common.Utils;

namespace UI.Screens.PlayerProfile
{
    [RequireComponent(typeof(Animator))]
    [UiScreen(Type = ScreenType.PopupSetUsername)]
    public class SetUsernamePopup : MonoBehaviour
    {
        public const string EVENT_CONFIRMED = "SetUsernamePopup.onConfirm";
        public const string EVENT_CLOSED = "SetUsernamePopup.onClose";

        [SerializeField] private InputField _inputField;
        [SerializeField] private Text _hintLabel;

        private const string ANIMATOR_DISABLED_KEY = "ShortNickname";
        private const string ANIMATOR_FOCUS_KEY = "OnFocus";
        private const string NOT_UNIQUE_NAME_PHRASE_ID = "Error_NotUniq_Nickname";
        private const string NOT_UNIQUE_NAME_ERROR = "ERROR_NAME_ISNT_UNIQUE";
        
        private CompositeDisposable _subscriptions;
        private Animator _animator;
        
        /// <summary>
        /// Fetched on first use; RequireComponent guarantees an Animator is present.
        /// </summary>
        private Animator Animator => _animator == null ? (_animator = GetComponent<Animator>()) : _animator;
        
        private void OnEnable()
        {
            _inputField.characterLimit = Storage.GetStorage().UserSettings.MaxNameLength;
            // Sets the hint and validity flag for whatever text the field holds before the name
            // binding fills it.
            OnInputFieldChange();
            
            var userInfo = UserInfo.GetUserInfo();
            _subscriptions = new CompositeDisposable
            {
                userInfo.Name.Subscribe(OnUsernameChanged)
            };
        }

        private void OnDisable()
        {
            // Sent on every disable, whether or not a name was confirmed.
            CommandsStreams.Main.OnNext(EVENT_CLOSED);
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void Update()
        {
            // Polled every frame because focus is read from isFocused rather than from an event.
            Animator.SetBool(ANIMATOR_FOCUS_KEY, _inputField.isFocused);
        }
        
        private void OnUsernameChanged(string userName)
        {
            // Any unsaved edit is replaced whenever the user info's name changes.
            _inputField.text = userName;
            UpdateAnimator();
        }
        
        public void OnInputFieldChange()
        {
            var storage = Storage.GetStorage();
            // A false result from CheckInvalidCharacters selects the special-symbol hint.
            // Otherwise the hint shows the min and max name lengths.
            var hasSpecialSymbols = !SetNameCommand.CheckInvalidCharacters(_inputField.text, storage);
            
            if (hasSpecialSymbols)
            {
                _hintLabel.text = GeneratorUtils.GetPhrase(storage, "NicknameHintSpecial");
            }
            else
            {
                _hintLabel.text = GeneratorUtils.GetPhrase(storage, "NicknameHint").F(storage.UserSettings.MinNameLength, storage.UserSettings.MaxNameLength);
            }
            
            UpdateAnimator();
        }
        
        [UsedImplicitly]
        public void OnConfirmClick()
        {
            var storage = Storage.GetStorage();
            var userInfo = UserInfo.GetUserInfo();
            // An unchanged name skips the server: the confirm event and back navigation happen at
            // once.
            if (_inputField.text.Equals(userInfo.Name.CurrentValue))
            {
                CommandsStreams.Main.OnNext(EVENT_CONFIRMED);
                CommandsStreams.Main.OnNext("UIManager.back");
                return;
            }
            
            // Invalid names return silently; the animator flag already marks them.
            if (!SetNameCommand.IsValidUsername(_inputField.text, storage))
            {
                return;
            }
            
            // The loader is keyed to this popup and hidden again in both OnSuccess and OnError.
            LoaderScreenController.ShowLoader(this);
            var command = new SetNameCommand(_inputField.text)
            {
                OnSuccess = data => OnSuccess(),
                OnError = OnError
            };
            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", (GameCommandBase) command);
        }

        private void OnSuccess()
        {
            CommandsStreams.Main.OnNext(EVENT_CONFIRMED);
            LoaderScreenController.HideLoader(this);
            CommandsStreams.Main.OnNext("UIManager.back");
        }

        private void OnError(string error)
        {
            LoaderScreenController.HideLoader(this);

            // Only the non-unique name error is shown to the player; every other error is logged.
            if (error == NOT_UNIQUE_NAME_ERROR)
            {
                Notification.Show(GeneratorUtils.GetPhrase(Storage.GetStorage(), NOT_UNIQUE_NAME_PHRASE_ID), Notification.NotificationScreenType.Notification);
            }
            else
            {
                Debug.LogError(error);
            }
        }
        
        private void UpdateAnimator()
        {
            Animator.SetBool(ANIMATOR_DISABLED_KEY, !SetNameCommand.IsValidUsername(_inputField.text, Storage.GetStorage()));
        }
    }
}
