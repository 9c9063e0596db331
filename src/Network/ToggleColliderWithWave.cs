/*
 * Switches every child collider on or off when a chosen wave index is announced. Subscriptions are
 * made in OnEnable and disposed in OnDisable, and the colliders are collected once per enable.
 * Activate-type colliders start disabled and are enabled when the index matches. Deactivate-type
 * colliders are left as they are until then and are disabled on a match. A start-game message for
 * a different fight disables the component, which ends its subscriptions.
 */
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace Network
{
    public class ToggleColliderWithWave : MonoBehaviour
    {
        [HideInInspector] public int FightIndex;
        [HideInInspector] public int WaveIndex;
        public ToggleTypeE ToggleType;

        private CompositeDisposable _subscriptions;

        private Collider[] _colliders;

        private void OnEnable()
        {
	        _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<StartGameData>("Connector.startGame", OnStartGame),
                CommandsStreams.Main.Subscribe<int>("WavesManager.eventWaveFinished", OnWaveStarted),
                CommandsStreams.Main.Subscribe<SpawnNextWaveData>("Connector.spawnNextWave", OnSpawnNextWaveData)
            };

	        _colliders = GetComponentsInChildren<Collider>();

	        // Deactivate by default
	        if (ToggleType == ToggleTypeE.Activate)
            {
		        foreach (var col in _colliders)
		        {
			        col.enabled = false;
		        }
	        }
        }

        private void OnSpawnNextWaveData(SpawnNextWaveData data)
        {
	        OnWaveStarted(data.Order);
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnStartGame(StartGameData startGameData)
        {
            if (FightIndex != startGameData.FightIndex)
            {
                // Setting enabled to false runs OnDisable, which disposes the subscriptions, so
                // colliders keep whatever state they have now.
                enabled = false;
            }
        }

        /// <summary>
        /// Receives both the "WavesManager.eventWaveFinished" payload and SpawnNextWaveData.Order.
        /// For example, with WaveIndex 2 and Activate, receiving 2 enables all colliders, and any
        /// other value changes nothing.
        /// </summary>
        private void OnWaveStarted(int waveIndex)
        {
            if (WaveIndex == waveIndex)
            {
                foreach (var col in _colliders)
                {
                    col.enabled = ToggleType == ToggleTypeE.Activate;
                }
            }
        }

        public enum ToggleTypeE
        {
            Activate,
            Deactivate
        }
    }
}
