/*
 * Permissions popup whose two buttons run callbacks supplied in the opening context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using UnityEngine;


namespace UI.Screens
{
    [UiScreen(Type = ScreenType.ApplicationPermissions)]
    public class ApplicationPermissionsPopup : MonoBehaviour, IInitWithContext
    {
        private Action _onExit;
        private Action _onSettings;

        public void InitWithContext(object context)
        {
            // The context must hold a list of actions: the first runs on exit and the last on
            // settings. With one entry both buttons run the same action, and an empty list makes
            // First throw.
            List<Action> actions = context.GetFromContext<List<Action>>();
            _onExit = actions.First();
            _onSettings = actions.Last();
        }
        
        [UsedImplicitly]
        public void OnExitClick()
        {
            _onExit();
        }
        [UsedImplicitly]
        public void OnSettingsClick()
        {
            _onSettings();
        }
    }
}
