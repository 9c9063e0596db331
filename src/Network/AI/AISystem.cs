/*
 * Runs the enemy bots of one Game on the server. Start subscribes to the spawn-bots command.
 * OnSpawnBots fills each received SpawnQueue with scaled BotData and keeps it. UpdateLogic then
 * advances the kept queues each tick. SpawnBot takes a free target slot, throttles repeats from
 * one spawn point, and activates a pooled inactive bot that AddBot created. The dead-enemy checks
 * and the wave-limit count read that same pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Assets.Prototype.Gameplay.WaveDescription;
using Assets.Scripts.Common;
using Newtonsoft.Json.Linq;
using ServerData;
using Network.Client;
using ServerSide.Time;
using UnityEngine;
using Yarx;
using Random = UnityEngine.Random;

namespace Network.AI
{
	public class AISystem : BaseSystem
	{
		public const string EVENT_SPAWN_BOTS = "AISystem.spawnBots";
		public const string SPAWN_ANIMATOR_TRIGGER = "Spawn";

		private readonly Game _game;

		private List<Bot> _bots = new List<Bot>();
		private List<SpawnQueue> _spawnQueues = new List<SpawnQueue>();
		/// <summary>
		/// Bots already claimed by SpawnBot; later searches skip them even while they are still
		/// inactive.
		/// </summary>
		private HashSet<Bot> _usedBots = new HashSet<Bot>();
		private Dictionary<string, ServerData.Bot> _botsMap = new Dictionary<string, ServerData.Bot>();

		/// <summary>
		/// Per spawn point id, the last target point and spawn time, used by SpawnBot to refuse a
		/// repeat within 0.1 s.
		/// </summary>
		private readonly Dictionary<int, MapPointSpawnData> _spawnData = new Dictionary<int, MapPointSpawnData>();

		private struct MapPointSpawnData
		{
			public int LastTargetPointId;
			public float LasSpawnTime;
		}

		private bool _isRun;

		private CompositeDisposable _subscriptions;
		private int _spawnBotIndex = 0;
        private List<ServerData.Bot> _storageBots;

        public AISystem(Game game)
		{
			_game = game;
			_isRun = false;

		    Storage _storage = Storage.GetStorage();
            _storageBots = _storage.Bots.ToList().ConvertAll(item => item.Value);
		    foreach (ServerData.Bot bot in _storageBots)
		    {
		        _botsMap[bot.Name] = bot;
		    }
		}

		public override void Start()
		{
			if (_isRun)
			{
				return;
			}
			_isRun = true;

			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Server.Subscribe<Game, SpawnQueue>(EVENT_SPAWN_BOTS, OnSpawnBots)
			};
		}

	    public bool IsThereAnyBotsInQueues()
	    {
	        // Queues are kept only after OnSpawnBots found their BotCodeName in _botsMap, so the
	        // lookup in IsBlockFightFinish finds an entry.
	        return _spawnQueues.Count > 0 && _spawnQueues.Exists(IsBlockFightFinish);
	    }

	    private bool IsBlockFightFinish(SpawnQueue queue)
	    {
	        return !_botsMap[queue.BotCodeName].NotBlockFightFinish;
	    }

	    public override void UpdateLogic()
		{
			// Each tick calls Update on every queue with the frame delta and removes the ones that
			// return true.
			_spawnQueues.RemoveAll(UpdateSpawnQueue);
		}

		private bool UpdateSpawnQueue(SpawnQueue spawnQueue)
		{
			return spawnQueue.Update(GameTime.DeltaTime, this);
		}

		public override void Stop()
		{
			_bots.ForEach(bot => bot.Dispose());
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		public bool IsAllBlockingEnemiesDead
		{
			// BotData built by OnSpawnBots has NotBlockWave set, so this check ignores bots
			// carrying it.
			get { return _bots.Find(bot => bot.IsActive && bot.Alive && bot.Type == Player.PlayerType.Enemy && !bot.Description.NotBlockWave) == null; }
		}

		public bool IsAllEnemiesDead
		{
			get
			{
				Predicate<Bot> predicate = delegate (Bot bot)
				{
					// Unlike the property above, this reads the storage flag NotBlockFightFinish
					// and counts only Red-group bots.
					return bot.IsActive && bot.Alive && bot.Type == Player.PlayerType.Enemy && !bot.Description.StorageBot.NotBlockFightFinish && bot.Group == Groups.Red;
				};
				return _bots.Find(predicate) == null;
			}
		}

		public Bot SpawnBot(BotData botData, MapPoint mapPoint = null, MapPoint spawnPoint = null, bool spawned = false, Action<Bot> callback = null)
		{
			var point = mapPoint;

			// With no mapPoint, spawnPoint must be non-null: a random neighbor with a free slot is
			// chosen, or null is returned when none has one.
			if (point == null)
			{
				var freePoints = spawnPoint.Neighbors
										 .FindAll(delegate (MapPoint p) { return p.HasFreeSlot(); });

				if (freePoints.Count == 0)
				{
					return null;
				}

				point = freePoints[Random.Range(0, freePoints.Count)];
			}

			var targetSlot = point.TakeFreeSlot();

			if (targetSlot == null)
			{
				return null;
			}

			var spawnSlot = spawnPoint == null ? null : spawnPoint.GetSlot();

			// Same spawn point to same target under 0.1 s ago releases the slot and returns null;
			// last spawn at 10.00 and now 10.05 gives 0.05, refused.
			if (spawnSlot != null && _spawnData.ContainsKey(spawnPoint.Id))
			{
				if (_spawnData[spawnPoint.Id].LastTargetPointId == targetSlot.Point.Id)
				{
					if (GameTime.Time - _spawnData[spawnPoint.Id].LasSpawnTime < 0.1f)
					{
						targetSlot.FreeSlot();

						return null;
					}
				}
			}

			var bot = SpawnBot(botData, spawnSlot ?? targetSlot, targetSlot, spawned, callback);

			if (bot == null)
			{
				// Releasing the slot when no pooled bot is free keeps it from staying taken with
				// no bot in it.
				targetSlot.FreeSlot();
			}

			return bot;
		}

		public Bot SpawnBot(BotData botData, MapPoint.SlotData spawnSlot, MapPoint.SlotData targetSlot, bool spawned, Action<Bot> callback)
		{
			// Candidates are alive, inactive, unclaimed pool bots whose Description equals
			// botData; none gives null, and the caller frees the slot.
			var bot = _bots.Find(delegate (Bot p) { return p.Alive && p.Description == botData && !p.IsActive && !_usedBots.Contains(p); });

			if (bot == null)
			{
				return bot;
			}

			_usedBots.Add(bot);

			_spawnData[spawnSlot.Point.Id] = new MapPointSpawnData
			{
				LasSpawnTime = GameTime.Time,
				LastTargetPointId = targetSlot.Point.Id
			};

			// The bot is set up only in this callback, after CreateUnit; until then it stays
			// inactive but claimed. The caller's callback runs last.
			bot.CreateUnit(spawnSlot, botData.Name, spawned, delegate
			{
				bot.AttackOnlyPlayer = botData.StorageBot.AttackOnlyPlayer;
			    bot.AttackBots = botData.StorageBot.AttackBots;
				bot.BulletDamageModifier = botData.Info.BulletDamageModifier;
				bot.CommonDamageModifier = botData.Info.CommonDamageModifier;
				bot.IsActive = true;
				bot.IsMechanical = bot.CurrentUnit.Mechanical;
				bot.IsArmored = bot.StorageUnit.Armored;
				bot.Up();
				bot.Move(targetSlot, botData.StorageBot.RunOutVelocity);
				bot.CurrentUnit.name = botData.Info.Code;
				bot.CurrentUnit.SelectNearestTarget = botData.StorageBot.SelectNearestOpponent;

				bot.RunOut();

				bot.OrientationMode = botData.Info.MovementOrientation;
				bot.SpawnedByWaveManager = botData.SpawnedByWaveManager;

				if (botData.Info.Immortal)
				{
					bot.CurrentUnit.SetImmortalMode(true, false);
				}

				if (spawned)
				{
					bot.CurrentUnit.SetAnimatorTrigger(SPAWN_ANIMATOR_TRIGGER);
				}

				if (bot.HasPsiPotential)
				{
					bot.CurrentUnit.EnablePsiPotentialEffect();
				}

				if (callback != null)
				{
					callback(bot);
				}
			}, botData);

			return bot;
		}

		/// <summary>
		/// Counts active, alive enemies that affect the wave limit plus each queue's pending ones:
		/// 3 such bots and queues reporting 2 and 1 give 6.
		/// </summary>
		public int GetAliveAffectsWaveLimitBots()
		{
			int result = 0;

			foreach (var bot in _bots)
			{
				if (bot.IsActive && bot.Alive && bot.Type == Player.PlayerType.Enemy && bot.AffectsWaveLimit)
				{
					++result;
				}
			}

			foreach (SpawnQueue queue in _spawnQueues)
			{
				result += queue.GetAffectsWaveLimitBots();
			}

			return result;
		}

		private void OnSpawnBots(Game game, SpawnQueue queue)
		{
			if (game != _game)
			{
				return;
			}

			ServerData.Bot storageBotById;
			_botsMap.TryGetValue(queue.BotCodeName, out storageBotById);

			// An unknown BotCodeName logs an error and the queue is dropped, never added to
			// _spawnQueues.
			if (storageBotById == null)
			{
				Debug.LogError("Couldn't find a bot with name " + queue.BotCodeName);

				return;
			}

			// Game and queue multipliers combine: storage Health 100, game 1.5 and queue 2 give
			// Health 300 after RoundToInt.
			var hpMultiplier = game.Info.BotHpMultiplier * queue.HpMultiplier;
			var damageMultiplier = game.Info.BotDamageMultiplier * queue.DamageMultiplier;

			// Each of queue.Count entries gets its own BotData; with Count zero nothing is
			// enqueued but the queue is still kept.
			for (var i = 0; i < queue.Count; ++i)
			{
				var botDescription = new BotData(storageBotById.Id);
				botDescription.NotBlockWave = true;
				botDescription.Type = Player.PlayerType.Enemy;
				botDescription.Name = storageBotById.Unit.Title;
				var botInfo = storageBotById.CreateBotInfo();
				botInfo.Health = Mathf.RoundToInt(storageBotById.Health * hpMultiplier);
				botInfo.DamageMultiplier = damageMultiplier;
				botDescription.Info = botInfo;

				queue.Enqueue(botDescription);
			}

			_spawnQueues.Add(queue);
		}

		internal void AddBot(BotData botData)
		{
			AddBot(" spawn bot " + _spawnBotIndex++, botData, Groups.Red);
		}

		internal Bot AddBot(string botName, BotData botData, Groups group)
		{
			if (_game.Mode == GameMode.COOP && botData.Type == Player.PlayerType.Ally)
			{
				return null;
			}

			var isEnemy = botData.Type == Player.PlayerType.Enemy;
			IBehaviour behaviour = (isEnemy) ? new EnemyBehaviour() as IBehaviour : new AllyBehaviour();
			var playerInfo = PlayerInfo.CreateBotPlayer(botName, group);
			playerInfo.AddSkill(new SkillInfo("HP", botData.Info.Health));

			var bot = Bot.Create(_game, botData, playerInfo, behaviour);
			bot.SpawnedByWaveManager = botData.SpawnedByWaveManager;

			// Only enemies enter the pool, so allies are never reused by SpawnBot nor counted by
			// the dead checks.
			if (isEnemy)
			{
				_bots.Add(bot);
			}

			_game.AddPlayer(bot);

			return bot;
		}
	}
}
