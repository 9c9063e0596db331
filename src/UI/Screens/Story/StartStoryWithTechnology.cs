/*
 * Starts stories tied to technologies. It does so once at base load for every configured
 * technology already learned, and again whenever a technology is learned. The base-load pass can
 * fire one event per qualifying setting, while the learned event fires only for the first setting
 * with that id.
 */
namespace UI.Screens.Story {
    using System;

    using Assets.Scripts.Common;

    using ServerData;

    using ServerSide;

    using Tools;

    using UnityEngine;

    using Yarx;

    public class StartStoryWithTechnology : MonoBehaviour {
        [SerializeField]
        private TechnologyToStoryIdentifier[] _techSettings;

        private CompositeDisposable _subscriptions;

        private void Awake() {
            this._subscriptions = new CompositeDisposable();
            this._subscriptions.Add(
                CommandsStreams.Main.Subscribe<int>(
                    "UserInfo.EventTechnologyLearned",
                    this.OnTechnologyComplete));
            this._subscriptions.Add(
                CommandsStreams.Main.Subscribe<bool>(
                    "ConnectionScreensController.BaseLoaded",
                    this.OnBaseLoaded));
        }

        private void OnDestroy() { Utils.DisposeAndSetNull(ref this._subscriptions); }

        private void OnBaseLoaded(bool firstTime) {
            UserInfo userInfo = UserInfo.GetUserInfo();
            foreach (TechnologyToStoryIdentifier setting in this._techSettings) {
                // Settings whose technology is missing from the user's list are skipped, as are
                // those not yet in the Learned state.
                UserInfo.Technology tech = userInfo.Technologies.Find(
                    curTech =>
                    curTech.Id == setting.TechnologyId);
                if (tech == null) {
                    continue;
                }

                if (tech.State.CurrentValue != UserInfo.Technology.StateE.Learned) {
                    continue;
                }

                // The title comes from the storage entry linked to the user's technology and is
                // used only in the log.
                StoryController.Log(Utils.F("Start story {0} with technology {1} ({2}) [onBaseLoaded]", setting.StoryIdentifier, tech.Id, tech.StorageTech.Title));
                CommandsStreams.Main.OnNext(
                    "StoryController.EventStoryStart",
                    setting.StoryIdentifier);
            }
        }

        private void OnTechnologyComplete(int techId) {
            TechnologyToStoryIdentifier setting =
                this._techSettings.Find(item => item.TechnologyId == techId);
            if (setting == null) {
                return;
            }

            StoryController.Log(Utils.F("Start story {0} with technology {1} [OnTechnologyComplete]", setting.StoryIdentifier, techId));

            CommandsStreams.Main.OnNext(
                "StoryController.EventStoryStart",
                setting.StoryIdentifier);
        }

        /// <summary>
        /// Maps one technology id to the story started when it is learned.
        /// </summary>
        [Serializable]
        public class TechnologyToStoryIdentifier
        {
            [ShowStorageSelect(ShowStorageSelect.CollectionE.Technology)]
            public int TechnologyId;

            public string StoryIdentifier;
        }
    }
}
