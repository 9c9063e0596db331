/*
 * Keeps a hint label showing a localized phrase formatted with the reactor's current level. It
 * subscribes to level changes once user info is available and disposes that subscription when
 * destroyed.
 */
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using Yarx;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Reactor
{
    public class ReactorHint : MonoBehaviour
    {
        [SerializeField] private Text _hint;
        [SerializeField] private string _localizationKey = "LabReactorHint";
		
        private System.IDisposable _subscriptionOnLevelChange;

        private void Start()
        {
            var authServer = AuthServer.Get();
            // When user info isn't loaded yet, Initialize is sent as a callback on the main
            // command stream, to run once the info arrives.
            if (authServer == null || authServer.UserInfo == null || authServer.UserInfo.CurrentValue == null)
            {
                CommandsStreams.Main.OnNext<System.Action<UserInfo>>("AuthServerBehaviour.getUserInfo", Initialize);
            }
            else
            {
                Initialize(authServer.UserInfo.CurrentValue);
            }
        }

        private void Initialize(UserInfo userInfo)
        {
            var reactorController = userInfo.Buildings.ReactorController;
            _subscriptionOnLevelChange = reactorController.Reactor.Level.Subscribe(UpdateHint);
        }

        private void OnDestroy()
        {
            // The subscription stays null if that callback never ran.
            if (_subscriptionOnLevelChange != null)
            {
                _subscriptionOnLevelChange.Dispose();
            }
        }

        private void UpdateHint(int level)
        {
            var storage = Storage.GetStorage();
            _hint.text = Assets.Scripts.Common.Utils.F(storage.GetPhrase(_localizationKey), level);
        }
    }
}
