/*
 * Runs a base-defence test fight from a button. A click disables the button and requests the fight
 * config from the server; on success it builds a local game, equips the recommended weapons, opens
 * the splash screen and starts the offline fight. Either reply, success or error, re-enables the
 * button. The listener is added in the constructor and removed in Dispose, so each instance needs
 * disposing.
 */
using System;
using Assets.Scripts.Common;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.FightPrepare;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Storage = ServerData.Storage;

namespace UI.Polygon
{
    public sealed class BaseDefenceTestController : IDisposable
    {
        [Serializable]
        public sealed class BaseDefenceTestControllerSettings
        {
            [SerializeField] private Button _button;

            public Button Button
            {
                get { return _button; }
            }
        }

        private readonly Storage                               _storage;

        private readonly UserInfo                              _userInfo;

        private readonly BaseDefenceTestControllerSettings _settings;

        public BaseDefenceTestController(BaseDefenceTestControllerSettings settings)
        {
            _settings = settings;

            _storage = Storage.GetStorage();
            _userInfo = UserInfo.GetUserInfo();
            // Registered once per instance; Dispose removes this same delegate.
            _settings.Button.onClick.AddListener(StartTest);
        }

        private void StartTest()
        {
            LockButton(true);
            GameCommandBase command = new BaseGetFightConfigCommand
            {
                OnSuccess = data =>
                {
                    LockButton(false);
                    // The "base" part of the reply is read as a dictionary and attached to the
                    // configured fight to make the local game.
                    var localGame = _storage.BaseDefenseSettings.FightId.SetUserData(-1, JsonUtils.JsonGetDict("base", data), -1);
                    // Weapons and the splash screen are set before the start event is sent, so the
                    // fight starts with them in place.
                    SetWeapons(localGame);
                    SetSplashScreen(localGame);
                    CommandsStreams.Main.OnNext("Server.startBaseDefenceOffline", localGame);
                },
                OnError = error =>
                {
                    LockButton(false);
                }
            };
            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", command);
        }

        private void LockButton(bool isLocked)
        {
            if (_settings.Button != null)
            {
                _settings.Button.interactable = !isLocked;
            }
        }

        private void SetWeapons(ServerData.ILocalGame localGame)
        {
            var types = localGame.GetFraction().GetWeaponRecommendations();
            foreach (var type in types)
            {
                // For each recommended type, the best owned weapon becomes the last selected
                // weapon of its kind.
                var weapon = _userInfo.GetBestWeapon(type);
                _userInfo.LastSelectedWeapons.GetLastWeapon(weapon.ItemWeapon.Kind.Type).OnNext(weapon.Id);
            }
        }

        private void SetSplashScreen(ServerData.ILocalGame localGame)
        {
            var screenType = FightPrepareScreen.GetScreenType(localGame);
            _userInfo.CachedSplashScreenContext.ScreenType = screenType;
            _userInfo.CachedSplashScreenContext.SetSharedSplashScreenInfo(_storage, localGame);
            // The screen opens with a default context created from the cached context just filled.
            UIManager.OpenScreen(screenType, _userInfo.CachedSplashScreenContext.CreateDefault(), false);
        }

        public void Dispose()
        {
            _settings.Button.onClick.RemoveListener(StartTest);
        }
    }
}
