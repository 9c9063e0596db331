/*
 * Runs one wave's bot spawning. Start sends the next-wave message and spawns destructables. It
 * then builds a shuffled queue that repeats each bot by its Count, unlocks the listed points, and
 * creates a cooldown entry for each neighbor of the valid spawn points. UpdateLogic is called with
 * a shared spawn budget. It waits out the start delay, cools the targets, waits the random delay
 * between bots and respects MaxBots. It then spawns at most one queued bot per call, at a random
 * valid point aimed at a cooled neighbor. Bots reported through the manager's callback are tracked
 * for alive counts and removed from the pending list.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Prototype.Gameplay;
using Assets.Scripts.Common;
using Network.AI;
using UnityEngine;

namespace Network.Waves
{
    public class WaveData : IHasUpdate
    {
        public readonly WaveDescription Description;
        public readonly List<WaveDescription.BotData> Bots = new List<WaveDescription.BotData>();
        public readonly Dictionary<WaveDescription.DestructableData, int> DeadDestructableCount = new Dictionary<WaveDescription.DestructableData, int>();

        /// <summary>
        /// One cooldown entry per distinct neighbor of any valid spawn point, filled in Start.
        /// </summary>
        private readonly List<SpawnPointData> _targetPoints = new List<SpawnPointData>();

        /// <summary>
        /// Holds one entry per unit still to spawn and shrinks as spawns succeed.
        /// </summary>
        private List<WaveDescription.BotData> _spawnQueue = new List<WaveDescription.BotData>();
        /// <summary>
        /// Starts equal to the queue but shrinks only when the manager's callback reports a spawned
        /// bot, so it holds bots not yet confirmed spawned.
        /// </summary>
        private List<WaveDescription.BotData> _bots = new List<WaveDescription.BotData>();
        private List<Bot> _spawnedBots = new List<Bot>();

        private float _delayBetweenBots;
        private float _waitStartTimer;
        /// <summary>
        /// Reused buffer returned by GetSpawnPoints, so a returned list is only valid until the
        /// next call.
        /// </summary>
        private List<MapPoint> _points = new List<MapPoint>();

        public WaveData(WaveDescription wave)
        {
            Description = wave;

            if (wave.Bots != null)
            {
                Bots.AddRange(wave.Bots);
            }

            if (wave.Destructables != null)
            {
                foreach (var item in wave.Destructables)
                {
                    DeadDestructableCount.AddNew(item);
                }
            }
        }

        public void UpdateLogic(WavesManager manager, ref int maxSpawnCount)
        {
            // With no budget left, nothing advances: the start wait, point cooldowns and delay all
            // pause.
            if (maxSpawnCount <= 0)
            {
                return;
            }

            // Points do not cool during the start wait, but they do cool during the delay between
            // bots below.
            if (_waitStartTimer > 0)
            {
                _waitStartTimer -= ServerSide.Time.GameTime.DeltaTime;
                return;
            }

            foreach (var spawnPoint in _targetPoints)
            {
                spawnPoint.Cool(ServerSide.Time.GameTime.DeltaTime);
            }

            if (_delayBetweenBots > 0)
            {
                _delayBetweenBots -= ServerSide.Time.GameTime.DeltaTime;
                return;
            }

            // A MaxBots of 0 means no cap. The count skips dead bots and those marked
            // NotBlockFightFinish.
            if (Description.MaxBots > 0 && GetCountAliveSpawnedBots() >= Description.MaxBots)
            {
                return;
            }

            WaveDescription.BotData boxToRemove = null;
            // Cooled points are recomputed for each queued bot. A bot with no valid point next to
            // a cooled one is skipped and stays queued.
            foreach (var bot in _spawnQueue)
            {
                var cooledPoints = GetCooledPoints();
                var spawnPoints = this.GetSpawnPoints(manager, bot, cooledPoints);
                if (spawnPoints.Count <= 0)
                {
                    continue;
                }

                // The target is the first cooled point, in shuffled order, that neighbors the
                // chosen spawn point. FindAll returned a new list, so shuffling leaves
                // _targetPoints in order.
                var spawnPoint = spawnPoints.GetRandom();
                var targetPoint = cooledPoints.
                    ShuffleInPlace().
                    FirstOrDefault(item => spawnPoint.Neighbors.Contains(item.Point));
                if (targetPoint != null)
                {
                    // On failure, the loop moves on to the next queued bot.
                    var success = manager.SpawnBot(bot, spawnPoint, targetPoint.Point, RemoveBotOnSpawn);
                    if (success)
                    {
                        maxSpawnCount--;
                        if (maxSpawnCount <= 0)
                        {
                            // Once the budget runs out, the bot is removed and the call returns at
                            // once. It still applies the point reset and the delay that a normal
                            // spawn sets.
                            if (!targetPoint.Point.HasFreeSlot())
                            {
                                targetPoint.Reset();
                            }

                            _delayBetweenBots = GetDelay();
                            _spawnQueue.Remove(bot);
                            return;
                        }

                        boxToRemove = bot;

                        // The target resets only when its slots are full after this spawn;
                        // otherwise it stays cooled for the next spawn.
                        if (!targetPoint.Point.HasFreeSlot())
                        {
                            // Reset target point timer
                            targetPoint.Reset();
                        }

                        _delayBetweenBots = GetDelay();
                        break;
                    }
                }
            }

            // The removal waits until after the loop, because changing a List during foreach
            // throws.
            if (boxToRemove != null)
            {
                _spawnQueue.Remove(boxToRemove);
            }
        }

        public int GetCountAliveSpawnedBots()
        {
            var count = 0;
            for (var i = 0; i < _spawnedBots.Count; i++)
            {
                var bot = _spawnedBots[i];
                if (bot.Alive && !bot.Description.StorageBot.NotBlockFightFinish)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// SpawnBot calls this. Remove drops only the first equal entry, so each spawn takes one of
        /// a bot's repeated entries out of _bots.
        /// </summary>
        private void RemoveBotOnSpawn(Bot bot)
        {
            _spawnedBots.Add(bot);

            _bots.Remove(bot.Description);
        }

        private List<SpawnPointData> GetCooledPoints()
        {
            return _targetPoints.FindAll((targetPoint) => targetPoint.Cooled);
        }

        public float GetDelay()
        {
            return Random.Range(Description.SpawnRange.x, Description.SpawnRange.y);
        }

        /// <summary>
        /// For example, pending entries of three blocking bots and two NotBlockWave bots give 3.
        /// </summary>
        public int NotSpawnedBlockingBotCount()
        {
            var count = 0;
            foreach (var bot in _bots)
            {
                count += bot.NotBlockWave ? 0 : 1;
            }
            return count;
        }

        public int BotsCount()
        {
            var count = 0;
            foreach (var bot in _bots)
            {
                count++;
            }
            return count;
        }

        public void Start(WavesManager manager)
        {
            manager.SendNextWaveMessage(Description);
            manager.SpawnDestructables(Description);

            var _spawnQueueRaw = new List<WaveDescription.BotData>();
            var spawnPoints = new HashSet<MapPoint>();
            // The flag is set on every bot description, including those that end up with no valid
            // point.
            foreach (var bot in Bots)
            {
                bot.SpawnedByWaveManager = true;
                var points = this.GetSpawnPoints(manager, bot);
                // A bot with no valid point is never queued, so it never spawns and is not counted
                // by _bots.
                if (points.Count > 0)
                {
                    foreach (var item in points)
                    {
                        foreach (var neighbor in item.Neighbors)
                        {
                            // The HashSet gives a neighbor shared by several points only one
                            // cooldown entry.
                            spawnPoints.Add(neighbor);
                        }
                    }
                    // A Count of 3 queues three references to the same BotData.
                    _spawnQueueRaw.AddRange(System.Linq.Enumerable.Repeat(bot, bot.Count));
                }
            }


            foreach (var unlockPointIndex in Description.UnlockedPoints)
            {
                manager.GetPoint(unlockPointIndex).SetLockState(false);
            }

            foreach (var point in spawnPoints)
            {
                // Each entry starts with timer 0, so it is cooled at once if it has a free slot
                // and no busy related point; SlotSpawnWaitSeconds applies after a Reset.
                _targetPoints.Add(new SpawnPointData(point, Description.SlotSpawnWaitSeconds));
            }

            _spawnQueue.AddRange(_spawnQueueRaw.Shuffle().ToList());
            _bots.AddRange(_spawnQueue);

            _waitStartTimer = Description.WaitSeconds;
        }

        /// <summary>
        /// A point qualifies if the description accepts it for the bot's name. When avaliablePoints
        /// is given, it also needs a neighbor among them.
        /// </summary>
        private List<MapPoint> GetSpawnPoints(WavesManager manager, WaveDescription.BotData bot, List<SpawnPointData> avaliablePoints = null)
        {
            _points.Clear();

            foreach (var point in manager.GetPoints())
            {
                if (Description.IsValidPoint(point, bot.StorageBot.Name))
                {
                    if (avaliablePoints == null || avaliablePoints.Exists((item) => point.Neighbors.Contains(item.Point)))
                    {
                        _points.Add(point);
                    }
                }
            }

            return _points;
        }
    }
}
