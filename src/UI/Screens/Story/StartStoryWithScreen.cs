/*
 * Starts stories tied to screens whenever the UI opens or returns to a screen. All four UI manager
 * events end in OnScreenOpen; the back event first asks the UI manager for the now-active screen.
 * Every setting for that screen whose optional item lock is open fires its own story-start event,
 * so several stories can start for one screen.
 */
namespace UI.Screens.Story {
    using System;
    using System.Collections.Generic;

    using Assets.Scripts.Common;

    using ServerSide;

    using Tools;

    using UnityEngine;

    using Yarx;

    public class StartStoryWithScreen : MonoBehaviour {
        [SerializeField]
        private List<Setting> _settings;

        private CompositeDisposable _subscriptions;

        private void Start() {
            this._subscriptions = new CompositeDisposable();
            this._subscriptions.Add(
                CommandsStreams.Main.Subscribe<ScreenType, bool>(
                    "UIManager.openScreen",
                    this.OnOpenScreen));
            this._subscriptions.Add(
                CommandsStreams.Main.Subscribe<ScreenType>(
                    "UIManager.EventGoToScreenWithType",
                    this.OnEventReturnToScreenWithType));
            this._subscriptions.Add(
                CommandsStreams.Main.Subscribe(
                    "UIManager.back",
                    this.OnUiBack));
            this._subscriptions.Add(
                CommandsStreams.Main.Subscribe<ScreenType, bool, object>(
                    "UIManager.openScreenWithContext",
                    this.OnScreenWithContext));
        }

        /// <summary>
        /// Back carries no screen, so the active screen is fetched through a callback and checked
        /// like a newly opened one.
        /// </summary>
        private void OnUiBack() {
            CommandsStreams.Main.OnNext<Action<ScreenType>>(
                "UIManager.getActiveScreen",
                this.OnScreenOpen);
        }

        private void OnEventReturnToScreenWithType(ScreenType type) { this.OnScreenOpen(type); }

        private void OnScreenWithContext(ScreenType type, bool shouldHidePrevScreen, object context) {
            this.OnScreenOpen(type);
        }

        private void OnOpenScreen(ScreenType type, bool shouldHidePrevScreen) { this.OnScreenOpen(type); }

        private void OnScreenOpen(ScreenType type) {
            UserInfo userInfo = UserInfo.GetUserInfo();
            foreach (Setting setting in this._settings) {
                if (setting.Screen != type) {
                    continue;
                }

                // None means no unlock condition; otherwise the item must be unlocked in the
                // user's interface locker state.
                if (setting.IfItemUnlocked != InterfaceLockersState.UnlockableItems.None &&
                    !userInfo.InteraceLockerState.IsItemUnlocked(setting.IfItemUnlocked)) {
                    continue;
                }

                StoryController.Log(Utils.F("Start story {0} with screen {1}", setting.StoryIdentifier, type));
                CommandsStreams.Main.OnNext(
                    "StoryController.EventStoryStart",
                    setting.StoryIdentifier);
            }
        }

        private void OnDestroy() { Utils.DisposeAndSetNull(ref this._subscriptions); }

        [Serializable]
        public class Setting
        {
            [SortEnumInInspector(typeof(ScreenType))]
            public ScreenType Screen;

            /// <summary>
            /// Older text form of the unlock condition, still read by IfItemUnlocked as a fallback.
            /// </summary>
            [Obsolete]
            public string IfInterfaceUnlocked;

            [SerializeField]
            private InterfaceLockersState.UnlockableItems _ifItemUnlocked;

            public string StoryIdentifier;

            /// <summary>
            /// Returns the enum field. While the field is None and the obsolete string is set, the
            /// string is parsed into the field once and kept, so later reads skip the parse.
            /// Enum.Parse throws if the string names no member, e.g. a misspelt item.
            /// </summary>
            public InterfaceLockersState.UnlockableItems IfItemUnlocked {
                get {
                    if (this._ifItemUnlocked == InterfaceLockersState.UnlockableItems.None &&
                        !string.IsNullOrEmpty(this.IfInterfaceUnlocked)) {
                        this._ifItemUnlocked = (InterfaceLockersState.UnlockableItems)Enum.Parse(
                            typeof(InterfaceLockersState.UnlockableItems),
                            this.IfInterfaceUnlocked);
                    }

                    return this._ifItemUnlocked;
                }
            }
        }
    }
}
