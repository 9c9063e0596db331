/*
 * Selects settings tabs through the Settings_State integer of the Animator on the same object, and
 * announces each switch with EVENT_TAB_UPDATED one frame later. While the object is disabled,
 * _lastSelectedTab holds -1 and the tab is kept in _tabBeforeDisable. Re-enabling therefore always
 * passes the equality check in SelectTab and applies the tab, sound and event again.
 */
using System.Collections;
using BaseScene;
using Common;
using JetBrains.Annotations;
using UnityEngine;

namespace UI.Screens.Settings
{
    public class TabController : MonoBehaviour
    {
        public const string EVENT_TAB_UPDATED = "TabController.eventTabUpdated";

        private const string SELECT_TAB_ANIMATOR_INT = "Settings_State";
        private const int DEFAULT_TAB = 0;

        private Animator _animator;
        private int _lastSelectedTab;
        private int _tabBeforeDisable;

        public void Awake()
        {
            _lastSelectedTab = DEFAULT_TAB;
            _animator = GetComponent<Animator>();
            _animator.SetInteger(SELECT_TAB_ANIMATOR_INT, DEFAULT_TAB);
        }

        private void OnEnable()
        {
            // On the first enable after Awake the index is already 0, so SelectTab(0) returns
            // without sound or event. Example: with tab 2 selected, disabling and enabling calls
            // SelectTab(2), which runs fully because _lastSelectedTab was -1.
            SelectTab(_lastSelectedTab == -1 ? _tabBeforeDisable : _lastSelectedTab);
        }

        private void OnDisable()
        {
            _tabBeforeDisable = _lastSelectedTab;
            _lastSelectedTab = -1;
        }

        [UsedImplicitly]
        public void SelectTab(int index)
        {
            if (_lastSelectedTab == index)
            {
                return;
            }

            _lastSelectedTab = index;
            CommandsStreams.Main.OnNext(SoundManager.EVENT_SOUND_ACTION, SoundManager.ActionE.SettingsTabSwitch);
            _animator.SetInteger(SELECT_TAB_ANIMATOR_INT, index);
            StartCoroutine(ThrowTabUpdated());
        }

        /// <summary>
        /// Waits one frame after the animator integer is set before announcing; SettingsScreen then
        /// restores its button states.
        /// </summary>
        private IEnumerator ThrowTabUpdated()
        {
            yield return null;
            CommandsStreams.Main.OnNext(EVENT_TAB_UPDATED);
        }
    }
}
