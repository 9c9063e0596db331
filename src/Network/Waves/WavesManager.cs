using System;
using System.Collections.Generic;
using Assets.Prototype.Gameplay;
using Network.AI;
using UnityEngine;

namespace Network.Waves
{
    /// <summary>
    /// Runs the waves of a fight one after another. The bots of every wave join the game as
    /// pooled, inactive players at once, so the fight cannot finish while some are still to come;
    /// each wave then brings its bots out through its spawn points. A wave ends when all its
    /// blocking bots have come out and died, and the next one starts.
    /// </summary>
    public class WavesManager : IDisposable
    {
        public const string EVENT_WAVE_FINISHED = "WavesManager.eventWaveFinished";

        /// <summary>
        /// Bots that may come out in one tick, over all running waves.
        /// </summary>
        private const int MAX_SPAWN_PER_UPDATE = 1;

        private readonly Game _game;
        private readonly AISystem _aiSystem;
        private readonly List<WaveData> _waves;
        private readonly List<SpawnDestructableData> _destructablesToSpawn = new List<SpawnDestructableData>();

        public WavesManager(Game game, AISystem aiSystem, WaveDescription[] waves, ServerData.ILocalGame localGame)
        {
            _game = game;
            _aiSystem = aiSystem;
            _waves = new List<WaveData>();
            foreach (var description in waves)
            {
                _waves.Add(new WaveData(description));
            }
            _waves.Sort((left, right) => left.Description.Order.CompareTo(right.Description.Order));
            CurrentWaveIndex = -1;

            foreach (var wave in _waves)
            {
                foreach (var bot in wave.Bots)
                {
                    for (var i = 0; i < bot.Count; i++)
                    {
                        _aiSystem.AddBot(bot);
                    }
                }
            }
        }

        public List<WaveData> Waves
        {
            get { return _waves; }
        }

        /// <summary>
        /// Index of the running wave; -1 before the first one starts.
        /// </summary>
        public int CurrentWaveIndex { get; private set; }

        public WaveData CurrentWave
        {
            get { return CurrentWaveIndex >= 0 && CurrentWaveIndex < _waves.Count ? _waves[CurrentWaveIndex] : null; }
        }

        public void UpdateLogic()
        {
            if (CurrentWaveIndex < 0)
            {
                StartNextWave();
            }

            var maxSpawnCount = MAX_SPAWN_PER_UPDATE;
            for (var i = 0; i <= CurrentWaveIndex && i < _waves.Count; i++)
            {
                _waves[i].UpdateLogic(this, ref maxSpawnCount);
            }

            UpdateDestructables();

            var wave = CurrentWave;
            if (wave != null && IsFinished(wave))
            {
                StartNextWave();
            }
        }

        /// <summary>
        /// A wave that waits for the death of all its bots ends only when none is alive; others
        /// end once their blocking bots are out and dead.
        /// </summary>
        private bool IsFinished(WaveData wave)
        {
            if (wave.Description.WaitDeathAllBots)
            {
                return wave.BotsCount() == 0 && wave.GetCountAliveSpawnedBots() == 0;
            }
            return wave.NotSpawnedBlockingBotCount() == 0 && _aiSystem.IsAllBlockingEnemiesDead;
        }

        private void StartNextWave()
        {
            if (CurrentWaveIndex + 1 >= _waves.Count)
            {
                return;
            }

            CurrentWaveIndex++;
            CommandsStreams.Main.OnNext(EVENT_WAVE_FINISHED, CurrentWaveIndex);
            _waves[CurrentWaveIndex].Start(this);
        }

        /// <summary>
        /// Brings a bot out from spawnPoint onto targetPoint; false when no pooled bot or no free
        /// slot is left.
        /// </summary>
        public bool SpawnBot(WaveDescription.BotData bot, MapPoint spawnPoint, MapPoint targetPoint, Action<Bot> onSpawn)
        {
            return _aiSystem.SpawnBot(bot, targetPoint, spawnPoint, false, onSpawn) != null;
        }

        public void SendNextWaveMessage(WaveDescription description)
        {
            _game.Broadcast(SpawnNextWaveData.MsgType, SpawnNextWaveData.Create(description.Order));
        }

        /// <summary>
        /// The wave's destructibles appear after its DestructablesWaitSeconds.
        /// </summary>
        public void SpawnDestructables(WaveDescription description)
        {
            if (description.Destructables == null)
            {
                return;
            }

            foreach (var data in description.Destructables)
            {
                _destructablesToSpawn.Add(new SpawnDestructableData(data, description.DestructablesWaitSeconds));
            }
        }

        private void UpdateDestructables()
        {
            for (var i = _destructablesToSpawn.Count - 1; i >= 0; i--)
            {
                var item = _destructablesToSpawn[i];
                item.Timer -= ServerSide.Time.GameTime.DeltaTime;
                if (item.Timer > 0)
                {
                    continue;
                }

                _destructablesToSpawn.RemoveAt(i);
                for (var count = 0; count < item.Data.Count; count++)
                {
                    SpawnDestructible(item.Data.Destructable.gameObject, item.Data.Point.transform, _ => { }, item.Data);
                }
            }
        }

        /// <summary>
        /// Puts a copy of the prefab at the transform into the game's world and hands it to the
        /// callback.
        /// </summary>
        public void SpawnDestructible(GameObject prefab, Transform transform, Action<Destructable> callback, WaveDescription.DestructableData data)
        {
            var instance = UnityEngine.Object.Instantiate(prefab, transform.position, transform.rotation);
            instance.layer = _game.Layer;

            var destructable = instance.GetComponent<Destructable>();
            if (destructable != null)
            {
                destructable.Activate();
                _game.World.Destructibles.Add(destructable);
            }

            var spawnable = instance.GetComponent<ISpawnable>();
            if (spawnable != null)
            {
                Game.SpawnObject(_game.Layer, spawnable);
            }

            callback(destructable);
        }

        public MapPoint GetPoint(int id)
        {
            return _game.GetPoint(id);
        }

        public List<MapPoint> GetPoints()
        {
            return _game.Points;
        }

        public void Dispose()
        {
            _destructablesToSpawn.Clear();
        }
    }
}
