/*
 * Starts a configured story once mining yields resources while at least one drone is not in
 * flight. Awake asks AuthServerBehaviour for user info through a callback. That callback stores
 * the info and subscribes to the mine list. Each change to the list rebuilds one subscription per
 * mine's mined count, and updates to those counts run the start checks.
 */
namespace UI.Screens.Story {
    using System;
    using System.Linq;

    using Assets.Scripts.Common;

    using UnityEngine;

    using Yarx;

    public class StartStoryWithMineResources : MonoBehaviour {
        [SerializeField]
        private string Identifier;

        /// <summary>
        /// Set in OnGetUserInfo; the mine and drone handlers read it, so they only run after that
        /// callback.
        /// </summary>
        private ServerSide.UserInfo _userInfo;

        private CompositeDisposable _mineSubscriptions;

        private CompositeDisposable _subscriptions;

        private void Awake() {
            this._subscriptions = new CompositeDisposable();
            CommandsStreams.Main.OnNext<Action<ServerSide.UserInfo>>(
                "AuthServerBehaviour.getUserInfo",
                this.OnGetUserInfo);
        }

        private void OnDestroy() {
            Utils.DisposeAndSetNull(ref this._subscriptions);
            Utils.DisposeAndSetNull(ref this._mineSubscriptions);
        }

        private void OnGetUserInfo(ServerSide.UserInfo userInfo) {
            this._userInfo = userInfo;
            this._subscriptions.Add(
                userInfo.Mines.Points.Subscribe(
                    this.OnMinesUdated));
        }

        private void OnMinesUdated(Yarx.Subjects.ReactiveListCommand command, ServerSide.UserInfoComponents.MineInfo[] points) {
            // Old per-mine subscriptions are dropped first, so a list change never leaves
            // duplicate handlers on mines that are still present.
            Utils.DisposeAndSetNull(ref this._mineSubscriptions);
            this._mineSubscriptions = new CompositeDisposable();
            foreach (ServerSide.UserInfoComponents.MineInfo point in this._userInfo.Mines.Points) {
                this._mineSubscriptions.Add(
                    point.MinedCount.Subscribe(
                        this.OnMinedCountUpdate));
            }
        }

        private void OnMinedCountUpdate(int mined) {
            if (!this.Identifier.IsNonEmpty()) {
                return;
            }

            if (mined <= 0) {
                return;
            }

            // All is true for an empty drone list, so a user with no drones never gets the story;
            // one drone not in flight is enough to pass.
            bool allDronesInFlight =
                this._userInfo.Drones.DroneInfos.All(droneInfo => droneInfo.IsInFlight);
            if (allDronesInFlight) {
                return;
            }

            StoryController.Log(Utils.F(
                "Start story {0} with mine resources (mined: {1})",
                this.Identifier,
                mined));
            CommandsStreams.Main.OnNext(
                "StoryController.EventStoryStart",
                this.Identifier);
        }
    }
}
