/*
 * Drives the base-defence menu. On each enable it creates a fresh test controller and binds the
 * animator's isLocked flag to the player's level compared with the PvP unlock level; on disable it
 * disposes both. The close button asks the polygon manager to close.
 */
using System;
using JetBrains.Annotations;
using UI.Polygon;
using UI.Screens;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Yarx.Extentions;

namespace UI
{
    [UiScreen(Type = ScreenType.BaseDefenceMenu)]
    public class BaseDefenceMenu : MonoBehaviour
    {
        [SerializeField] private BaseDefenceTestController.BaseDefenceTestControllerSettings _testControllerSettings;

        private BaseDefenceTestController _baseDefenceTestController;
        private Animator _animator;
        private IDisposable _subscription;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        private void OnEnable()
        {
            // Recreated on each enable; disposing it in OnDisable removes its button listener, so
            // listeners do not pile up.
            _baseDefenceTestController = new BaseDefenceTestController(_testControllerSettings);

            var userInfo = ServerSide.UserInfo.GetUserInfo();
            var storage = ServerData.Storage.GetStorage();
            var pvpUnlockLevel = storage.PvpSettings.PvpUnlockLevel;
            // Locked while the level is below the threshold: with unlock level 10, level 9 gives
            // true and level 10 gives false.
            _subscription = userInfo.Level.Select(level => level < pvpUnlockLevel).Subscribe(isLocked =>
            {
                _animator.SetBool("isLocked", isLocked);
            });
        }

        private void OnDisable()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _baseDefenceTestController);
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscription);
        }
        
        [UsedImplicitly]
        public void OnCloseClick()
        {
            CommandsStreams.Main.OnNext("PolygonManager.Close");
        }
    }
}
