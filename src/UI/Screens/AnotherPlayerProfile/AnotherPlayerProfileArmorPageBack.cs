/*
 * Back side of the armor page in another player's profile. Initialize subscribes to requests that
 * load the player's armor and weapon model and, optionally, a companion. Dispose ends those
 * subscriptions, so the two calls come in pairs. When a companion is present, a click on either
 * model switches the selection, fires the Switch trigger and publishes whether the companion is
 * now selected. Turning the page state on resets the animator to the player view and selects the
 * player model.
 */
using System;
using Assets.Scripts.Common;
using UI.Screens.CompanionsProfile;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.AnotherPlayerProfile
{
    public class AnotherPlayerProfileArmorPageBack : ScreenModelLoaderController
    {
        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private AnotherPlayerProfileUserModelLoader _userModelLoader;

        [SerializeField]
        private AnotherPlayerProfileCompanionModelLoader _companionModelLoader;

        private IDisposable _subscriptions;

        private CustomPhysicsRaycaster _raycaster;

        private ModelLoader _currentModel;
        private bool _hasCompanion;

        public override void Initialize(Camera camera)
        {
            base.Initialize(camera);

            // The camera may have no such raycaster; UpdatePageState checks for null before using
            // it.
            _raycaster = camera.GetComponent<CustomPhysicsRaycaster>();

            _subscriptions = new CompositeDisposable(
                CommandsStreams.Main.Subscribe<ServerData.Item.Armor, ServerData.Item, ServerData.Item.Companion>("AnotherPlayerProfile.eventSetComapanionModel", LoadModels),
                CommandsStreams.Main.Subscribe<bool>("AnotherPlayerProfile.eventUpdateArmorPageBackState", UpdatePageState));

            _userModelLoader.OnClick(OnModelSelected);
            _companionModelLoader.OnClick(OnModelSelected);
        }

        public override void Dispose()
        {
            base.Dispose();

            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        #region Methods

        private void LoadModels(ServerData.Item.Armor armorInfo, ServerData.Item weaponInfo, ServerData.Item.Companion companionInfo)
        {
            _userModelLoader.LoadModel(armorInfo, weaponInfo);
            _userModelLoader.transform.parent.gameObject.SetActive(true);

            // A profile without a companion hides the companion model and clears the
            // _hasCompanion flag.
            if (companionInfo != null)
            {
                _companionModelLoader.LoadModel(companionInfo);
                _companionModelLoader.transform.parent.gameObject.SetActive(true);

                _hasCompanion = true;
            }
            else
            {
                _companionModelLoader.transform.parent.gameObject.SetActive(false);

                _hasCompanion = false;
            }
        }

        /// <summary>
        /// Without a companion there is nothing to switch to, so clicks are ignored; clicking the
        /// model already selected does not fire the trigger again.
        /// </summary>
        private void OnModelSelected(ModelLoader model)
        {
            if (!_hasCompanion)
            {
                return;
            }

            if (_currentModel != model)
            {
                _currentModel = model;
                _animator.SetTrigger("Switch");

                ShowCompanionInfo();
            }
        }

        private void ShowCompanionInfo()
        {
            // Publishes true when the companion is selected and false when the player model is.
            CommandsStreams.Main.OnNext("AnotherPlayerProfile.eventShowCompanionInfo", _currentModel == _companionModelLoader);
        }

        private void UpdatePageState(bool enabled)
        {
            if (enabled)
            {
                // Entering the page jumps the animator straight to this state and moves the
                // selection back to the player model, whatever was selected before.
                _animator.Play("AnotherProfile_SwitchIdleBlake");

                _currentModel = _userModelLoader;
                ShowCompanionInfo();
            }

            // The raycaster is switched on and off together with the page state.
            if (_raycaster != null)
            {
                _raycaster.enabled = enabled;
            }
        }

        #endregion
    }
}
