/*
 * Shows a hologram character and a notifier for the first dialog in the user's queue, and opens
 * that dialog when clicked. Refresh hides everything, then shows the view whose character matches
 * the queued dialog and disables the hologram controller while it is shown. It returns early with
 * nothing shown if the queue is empty, the id isn't positive, the dialog isn't in storage, or no
 * view matches. A click opens the dialog screen with a callback that dequeues the dialog, hides
 * its view, re-enables the hologram controller, advances the story for tutorial-blocking dialogs
 * and refreshes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using Yarx;

namespace UI
{
    public class IncomingDialogManager : OpenScreenOnClick
    {
        public const string EVENT_REFRESH = "IncomingDialogManager.EventRefresh";

        [Serializable]
        public class CharacterView
        {
            public GameObject View;
            public IncomingDialog.HologramCharacterE Character;
        }

        [SerializeField] private List<CharacterView> _characterViews;
        [SerializeField] private GameObject _notifier;
        [SerializeField] private HologramController _hologramController;
        
        private UserInfo _userInfo;
        private Storage _storage;
        /// <summary>
        /// Set only when a dialog is shown and cleared on click, so a second click before the
        /// dialog finishes does nothing.
        /// </summary>
        private bool _waitForClick;
        private IncomingDialog _incomingDialog;
        private CompositeDisposable _subscriptions;
        
        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void Awake()
        {
            _userInfo = UserInfo.GetUserInfo();
            _storage = Storage.GetStorage();

            _subscriptions = new CompositeDisposable();
            // Other code can trigger Refresh by sending EVENT_REFRESH on the main command stream.
            _subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_REFRESH, Refresh));
        }

        private void Refresh()
        {
            _characterViews.ForEach(view => view.View.SetActive(false));
            _notifier.SetActive(false);

            if (_userInfo.DialogsCount() <= 0)
            {
                return;
            }

            var dialogId = _userInfo.PeekDialog();
            if (dialogId <= 0)
            {
                return;
            }
            
            var dialog = _storage.IncomingDialogs.GetValueAlways(dialogId);
            if (dialog == null)
            {
                return;
            }

            var characterView = _characterViews.Find(view => view.Character == dialog.HologramCharacter);
            if (characterView == null)
            {
                return;
            }

            if (_hologramController != null)
            {
                _hologramController.Enabled = false;
            }
            
            _waitForClick = true;
            characterView.View.SetActive(true);
            _incomingDialog = dialog;
            _notifier.SetActive(true);
        }

        private void OnEnable()
        {
            Refresh();
        }

        protected override void PerformClickAction()
        {
            if (!_waitForClick)
            {
                return;
            }

            _waitForClick = false;
            Action one = () =>
            {
                _userInfo.RemoveDialogFromQueue(_incomingDialog.Id);
                _characterViews.Find(view => view.Character == _incomingDialog.HologramCharacter).View.SetActive(false);
                _notifier.SetActive(false);
                if (_hologramController != null)
                {
                    _hologramController.Enabled = true;
                }
                if (_incomingDialog.BlockTutorial)
                {
                    CommandsStreams.Main.OnNext("StoryController.EventStoryProgress", string.Empty);
                }

                // Refreshing after the removal shows the next queued dialog, if there is one.
                Refresh();
            };

            UIManager.OpenScreen(ScreenType.Dialog, Utils.WrapToContext(_incomingDialog.Dialog, one));
        }
    }
}
