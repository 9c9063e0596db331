/*
 * Button handler that opens another player's profile. Initialize stores the user ID and bot flag
 * and rebinds the click listener. A click sends a user-info command through the command stream,
 * and a successful response is parsed into profile data and opened as the profile screen on its
 * Main page. Bots and errors only log.
 */
using System.Collections.Generic;
using ServerSide.Commands;
using UI.Screens.PlayerProfile;
using UnityEngine;
using UnityEngine.UI;
using Utils = Assets.Scripts.Common.Utils;

namespace UI.Screens.AnotherPlayerProfile
{
    [RequireComponent(typeof(Button))]
    public class ShowAnotherPlayerProfileButton : MonoBehaviour
    {
        [SerializeField] private Button _button;
        [SerializeField] private bool _applyLightProbes = true;
        
        private string _userID;
        private bool _isBot;

        public void Initialize(int userID)
        {
            Initialize(userID.ToString());
        }
        
        public void Initialize(string userID, bool isBot = false)
        {
            // Removing all listeners first keeps repeated Initialize calls from stacking handlers
            // when the button is reused for different users.
            _button.onClick.RemoveAllListeners();
            _userID = userID;
            _isBot = isBot;
            _button.onClick.AddListener(OnClickHandler);
        }

        private void OnClickHandler()
        {
            // A bot click logs an error and sends no request.
            if (_isBot)
            {
                Debug.LogError("Player is bot");
                return;
            }
            var command = new GetAnotherUserInfoCommand(_userID)
            {
                OnSuccess = OnSuccessfullResponse,
                OnError = OnErrorResponse
            };
            // The command goes out on the named stream event; its OnSuccess or OnError callback
            // runs when the response arrives.
            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
        }
        
        private void OnSuccessfullResponse(Dictionary<string, object> rawData)
        {
            var userData = new AnotherPlayerProfileData(rawData);
            var context = new AnotherPlayerProfileContext(PageType.Main, userData, false);
            UIManager.OpenScreen(ScreenType.AnotherPlayerProfile, Utils.WrapToContext(context), true);
        }
        
        private void OnErrorResponse(string error)
        {
            Debug.LogError(error);
        }
    }
}
