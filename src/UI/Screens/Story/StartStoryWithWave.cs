/*
 * Starts a story when a chosen wave of a chosen fight ends. On game start the component disables
 * itself unless both the fight index and the battle's scene key match this object. Unity's
 * OnDisable then disposes the subscriptions, so later wave events are ignored until the component
 * is enabled again.
 */
namespace UI.Screens.Story {
    using System;

    using Assets.Scripts.Common;

    using Network;

    using ServerData;
    using static ServerData.Fight;

    using UnityEngine;

    using Yarx;

    using Utils = Assets.Scripts.Common.Utils;

    public class StartStoryWithWave : MonoBehaviour {
        [SerializeField]
        private string _storyIdentifier;

        [HideInInspector]
        public int FightIndex;
        [HideInInspector]
        public int WaveIndex;

        private CompositeDisposable _subscriptions;

        private void OnEnable() {
            this._subscriptions = new CompositeDisposable {
                                                              CommandsStreams.Main.Subscribe<StartGameData>(
                                                                  "Connector.startGame",
                                                                  this.OnStartGame),
                                                              CommandsStreams.Main.Subscribe<int>(
                                                                  "WavesManager.eventWaveFinished",
                                                                  this.OnWaveStarted)
                                                          };
        }

        private void OnDisable() { Utils.DisposeAndSetNull(ref this._subscriptions); }

        /// <summary>
        /// The transform name serves as the scene key compared against the battle's; a mismatch
        /// disables the component inside the callback.
        /// </summary>
        private void OnStartGame(StartGameData startGameData) {
            if (this.FightIndex != startGameData.FightIndex) {
                this.enabled = false;
                return;
            }

            string logicName = this.transform.name;
            CommandsStreams.Server.OnNext<Action<Battle>>(
                "Game.EventGetBattle",
                (battle) => {
                    if (battle.SceneKey != logicName) {
                        this.enabled = false;
                    }
                });
        }

        /// <summary>
        /// Bound to the wave-finished event, so it fires when a finished wave's index equals
        /// WaveIndex, e.g. WaveIndex 2 starts the story as wave 2 ends.
        /// </summary>
        private void OnWaveStarted(int waveIndex) {
            if (this.WaveIndex == waveIndex) {
                StoryController.Log(Utils.F("Start story {0} with wave {1}", this._storyIdentifier, waveIndex));

                CommandsStreams.Main.OnNext(
                    "StoryController.EventStoryStart",
                    this._storyIdentifier);
            }
        }
    }
}
