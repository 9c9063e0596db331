/*
 * Confirmation dialog for leaving a social network, opened with a List<Action> context: the first
 * action belongs to the exit button and the last to the disconnect button. Every button first
 * publishes UIManager.EVENT_BACK to close the screen, then runs its action if it has one.
 */
using System;
using System.Linq;
using Common;
using JetBrains.Annotations;
using UnityEngine;
using UiScreen = UI.Screens.UiScreen;

namespace UI.Screens.Settings
{
    [UiScreen(Type = ScreenType.SocialExit)]
    public class SocialExitScreen: MonoBehaviour, IInitWithContext
    {
        private Action _onExit;
        private Action _onDisconnect;

        public void InitWithContext(object context)
        {
            // A list with one action gives both buttons that same action, and an empty list makes
            // First throw.
            var actions = Assets.Scripts.Common.Utils.GetFromContext<System.Collections.Generic.List<Action>>(context);
            _onExit = actions.First();
            _onDisconnect = actions.Last();
        }

        [UsedImplicitly]
        public void OnExitButtonClick()
        {
            CommandsStreams.Main.OnNext(UIManager.EVENT_BACK);
            _onExit();
        }

        [UsedImplicitly]
        public void OnDisconnectButtonClick()
        {
            CommandsStreams.Main.OnNext(UIManager.EVENT_BACK);
            _onDisconnect();
        }
        
        [UsedImplicitly]
        public void OnCloseButtonClick()
        {
            CommandsStreams.Main.OnNext(UIManager.EVENT_BACK);
        } 
    }
}
