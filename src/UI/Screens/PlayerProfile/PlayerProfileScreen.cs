/*
 * Tabbed profile screen. The selected tab index drives an Animator integer and each tab's selected
 * flag. On enable it selects the default tab. It also sends commands to show the menu unit, point
 * the character camera at the RawImage and set the model placeholder. On disable it resets the tab
 * index and hides the menu unit. InitWithContext shows the first-time username popup and plays the
 * enter sound.
 */
using System;
using BaseScene;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.PlayerProfile
{
    [UiScreen(Type = ScreenType.PlayerProfile)]
    public class PlayerProfileScreen : MonoBehaviour, IInitWithContext
    {
        private const string SELECTED_TAB_ANIMATOR_KEY = "TabStateSelected";

        [SerializeField]
        private PlayerProfileScreenTab[] _screenTabs;
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private int _deafaultTab;
        [SerializeField]
        private RawImage _characterView;
        [SerializeField]
        private RectTransform _characterPlaceholder;

        /// <summary>
        /// -1 means no tab is open.
        /// </summary>
        private int _openedTabIndex = -1;
        private readonly FirstEnterUserNameController _firstEnterUserNameController = new FirstEnterUserNameController();

        public void OpenTab(int tabIndex)
        {
            // Choosing the tab that is already open does nothing, so no switch sound plays.
            // Opening tab 1 while tab 1 is open is ignored.
            if (_openedTabIndex != tabIndex)
            {
                CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", SoundManager.ActionE.PlayerProfileTabSwitch);
                SelectTab(tabIndex);
            }
        }

        /// <summary>
        /// Switches without a sound, which is the path used when the screen is enabled.
        /// </summary>
        private void SelectTab(int tabIndex)
        {
            _openedTabIndex = tabIndex;
            _animator.SetInteger(SELECTED_TAB_ANIMATOR_KEY, tabIndex);
            UpdateTabsSelection(tabIndex);
        }

        private void UpdateTabsSelection(int tabIndex)
        {
            for (int i = 0; i < _screenTabs.Length; i++)
            {
                var tab = _screenTabs[i];
                // Each tab is marked selected only when its array index matches.
                tab.SetSelectedState(i == tabIndex);
            }
        }

        private void OnEnable()
        {
            SelectTab(_deafaultTab);
            CommandsStreams.Main.OnNext("MenuUnit.setVisible", true);
            CommandsStreams.Main.OnNext<RawImage, ScreenType>("FightPrepareCharacterView.eventSetCameraTarget", _characterView, ScreenType.PlayerProfile);
            CommandsStreams.Main.OnNext("BotModelLoader.SetModelPlaceholder", _characterPlaceholder);
        }

        private void OnDisable()
        {
            _openedTabIndex = -1;
            CommandsStreams.Main.OnNext("MenuUnit.setVisible", false);
        }

        public void InitWithContext(object context)
        {
            _firstEnterUserNameController.ShowPopupIfNeed();
            CommandsStreams.Main.OnNext("SoundManager.EventAllyUpgradeScreenEnterSound", 0);
        }
    }
}
