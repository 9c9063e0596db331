/*
 * Starts the first configured story whose mission milestone has been reached, provided that story
 * is neither marked done nor already running. The check runs when any story finishes and, through
 * a coroutine, when the base loads. Each run asks AuthServerBehaviour for storage and server,
 * reads mission progress from user info and fires at most one story-start event.
 */
namespace UI.Screens.Story {
    using System;

    using Assets.Scripts.Common;

    using ServerData;
    using ServerSide;

    using Tools;

    using UnityEngine;

    using Yarx;

    public class StartStoryWithMission : MonoBehaviour {
        [SerializeField]
        private MissionToStoryIdentifier[] _missionSettings;

        private CompositeDisposable _subscriptions;

        private void Start() {
            this._subscriptions = new CompositeDisposable();
            this._subscriptions.Add(
                CommandsStreams.Main.Subscribe<string>(
                    "StoryController.EventStoryFinish",
                    this.ProcessMissionSettings));
            this._subscriptions.Add(
                CommandsStreams.Main.Subscribe<bool>(
                    "ConnectionScreensController.BaseLoaded",
                    this.OnBaseLoaded));
        }

        private void OnDestroy() { Utils.DisposeAndSetNull(ref this._subscriptions); }

        private void OnBaseLoaded(bool firstTime) {
            // ProcessMissionSettings does not use the empty string passed here; any identifier
            // triggers the same full scan.
            this.StartCoroutine(Utils.CreateEnumerator(
                () => {
                    this.ProcessMissionSettings(string.Empty);
                }));
        }

        private void ProcessMissionSettings(string identifier) {
            CommandsStreams.Main.OnNext<Action<Storage, AuthServer>>(
                "AuthServerBehaviour.getStorageAndServer",
                (storage, authServer) => {
                    UserInfo userInfo = UserInfo.GetUserInfo();
                    if (!authServer.UserInfoReceived.CurrentValue || userInfo == null) {
                        return;
                    }

                    foreach (MissionToStoryIdentifier setting in this._missionSettings) {
                        MissionToStoryIdentifier settingsCopy = setting;
                        UserInfo.MissionProgress mission =
                            userInfo.Missions.Find(
                                item =>
                                item.Id == settingsCopy.MissionId);
                        if (mission == null) {
                            continue;
                        }

                        var nextFightIndex = mission.FightIndex.CurrentValue;
                        // True while the next fight index is below the fight count stored for the
                        // mission: with 3 fights, indexes 0 to 2 give true and index 3 gives
                        // false.
                        bool missionCompleted = nextFightIndex < storage.Missions[setting.MissionId].Fights.Count;

                        var targetIndex = settingsCopy.FightNumber;
                        // FightNumber 0 therefore passes only once the index has reached the fight
                        // count, e.g. index 3 of 3.
                        if (targetIndex == 0 && missionCompleted) {
                            continue;
                        }

                        // A positive FightNumber passes once the next fight index has reached it:
                        // FightNumber 2 is skipped at index 1 and passes at 2 or later.
                        if (targetIndex > 0 && targetIndex > nextFightIndex) {
                            continue;
                        }

                        // A tutorial value of exactly 1000 for the story identifier skips the
                        // setting; any other value, including the 0 given as the fallback, lets it
                        // continue.
                        bool storyCompleted = userInfo.Tutorials
                            .GetValueAlways(
                                setting.StoryIdentifier,
                                0) == 1000;
                        if (storyCompleted) {
                            continue;
                        }

                        bool isCurrentStory = false;
                        // isCurrentStory is only set if the callback runs inside this OnNext call;
                        // otherwise it stays false.
                        CommandsStreams.Main.OnNext<Action<StoryController.Story>>(
                            "StoryController.EventGetCurrentStory",
                            story => isCurrentStory =
                                         story != null && story.Identifier == settingsCopy.StoryIdentifier);
                        if (isCurrentStory) {
                            // Returns instead of continuing, so when the matching story is already
                            // running, later settings are not checked in this pass.
                            return;
                        }

                        StoryController.Log(Utils.F("Start story {0} with mission {1}", setting.StoryIdentifier, setting.MissionId));
                        CommandsStreams.Main.OnNext(
                            "StoryController.EventStoryStart",
                            setting.StoryIdentifier);
                        // Stopping here limits each pass to one story start, taken from the
                        // earliest qualifying setting in array order.
                        break;
                    }
                });
        }

        [Serializable]
        public class MissionToStoryIdentifier
        {
            [ShowStorageSelect(ShowStorageSelect.CollectionE.Missions)]
            public int MissionId;

            [Tooltip("0 = mission completed, 1 = first fight completed, 2 = second fight completed, ...")]
            public int FightNumber;

            public string StoryIdentifier;
        }
    }
}
