/*
 * Starts a story on a configured screen once a configured task is complete. Screen events pass
 * their screen type straight to OnScreenOpen. Task updates and the back event ask the UI manager
 * for the active screen first, so a task finished while its screen is already open still triggers.
 * Each matching setting fires its own start event.
 */
namespace UI.Screens.Story {
    using System;
    using System.Collections.Generic;

    using Assets.Scripts.Common;

    using ServerData;

    using ServerSide;

    using Tools;

    using UnityEngine;

    using Yarx;

    public class StartStoryWithTask : MonoBehaviour {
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
                CommandsStreams.Main.Subscribe<ScreenType, bool, object>(
                    "UIManager.openScreenWithContext",
                    this.OnScreenWithContext));
            this._subscriptions.Add(
                CommandsStreams.Main.Subscribe(
                    "UserInfo.TasksUpdated", 
                    this.CheckCurrentScreen));
            this._subscriptions.Add(
                CommandsStreams.Main.Subscribe(
                    "UIManager.back", 
                    this.CheckCurrentScreen));
        }

        private void OnOpenScreen(ScreenType type, bool shouldHidePrevScreen) { this.OnScreenOpen(type); }

        private void OnEventReturnToScreenWithType(ScreenType type) { this.OnScreenOpen(type); }

        private void OnScreenWithContext(ScreenType type, bool shouldHidePrevScreen, object context) {
            this.OnScreenOpen(type);
        }

        /// <summary>
        /// Used for events that carry no screen; the active screen arrives through the callback.
        /// </summary>
        private void CheckCurrentScreen() {
            CommandsStreams.Main.OnNext<Action<ScreenType>>(
                "UIManager.getActiveScreen",
                this.OnScreenOpen);
        }
        
        private void OnScreenOpen(ScreenType type) {
            UserInfo userInfo = UserInfo.GetUserInfo();
            Dictionary<int, UserTask> userTasks = Storage.GetStorage().UserTasks;
            foreach (Setting setting in this._settings) {
                // The dictionary indexer throws KeyNotFoundException for a TaskId that is absent
                // from storage. This lookup runs for every setting before the screen is compared.
                UserTask task = userTasks[setting.TaskId];
                bool isTaskComplete = userInfo.Tasks.IsCompleted(task);
                if (!isTaskComplete) {
                    continue;
                }

                if (setting.Screen != type) {
                    continue;
                }

                StoryController.Log(Utils.F("Start story {0} with task {1} ({2})", setting.StoryIdentifier, setting.TaskId, setting.Screen));
                CommandsStreams.Main.OnNext(
                    "StoryController.EventStoryStart",
                    setting.StoryIdentifier);
            }
        }

        private void OnDestroy() { Utils.DisposeAndSetNull(ref this._subscriptions); }

        /// <summary>
        /// One rule pairing a task, a screen and a story. Settings are checked independently, so
        /// duplicate entries send the start event more than once.
        /// </summary>
        [Serializable]
        public class Setting
        {
            [ShowStorageSelect(ShowStorageSelect.CollectionE.Task)]
            public int TaskId;

            [SortEnumInInspector(typeof(ScreenType))]
            public ScreenType Screen;

            public string StoryIdentifier;
        }
    }
}
