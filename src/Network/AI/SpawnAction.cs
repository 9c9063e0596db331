/*
 * Spawns bots of BotCodeName either at map spawn points or at the unit's Spawn-tagged child
 * transforms. IsAvailable rebuilds the list of free matching spawn points, which BeginInvoke then
 * uses to build a SpawnQueue. After PrepareTime, Invoke posts that queue once to the server
 * command stream. Break releases the queue's reserved slots, and aiming stays off from BeginInvoke
 * until LastInvoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Utils = Assets.Scripts.Common.Utils;

namespace Network.AI
{
	[Serializable]
	public class SpawnAction : ActionBase
	{
		private const string SPAWN_TAG = "Spawn";

		[HideInInspector]
		public string BotCodeName;
		public bool UseRaycast = true;
		public float PrepareTime;
		public float FirstDelay;
		public float Delay;
		public int Count;
		public string AnimatorTrigger;
		public float Duration;
		public bool UseSpawnPoints;
		public bool AffectsWaveLimit;
		public bool AlignRotation = true; 

		/// <summary> Variables для стейта, который создаст новый бот </summary>
		public VariableSerial[] Variables;

		private List<MapPoint> _spawnPoints = new List<MapPoint>();

		private SpawnQueue _spawnQueue;
		private float _timer;
		private bool _shouldSpawn;

		public override bool IsAvailable(Bot bot)
		{
			// The list is refilled on every availability check and is only filled here, so
			// BeginInvoke uses whatever the last IsAvailable call found.
			FillSpawnPoints(bot);
			if (UseSpawnPoints)
			{
				bool hasSpawnPoint = _spawnPoints.Count > 0;
				return base.IsAvailable(bot) && hasSpawnPoint;
			}

			return base.IsAvailable(bot);
		}

		public override float BeginInvoke(Bot bot)
		{
			if (Utils.IsNonEmpty(AnimatorTrigger))
			{
				bot.CurrentUnit.SetAnimatorTrigger(AnimatorTrigger);
			}

			_timer = PrepareTime;
			_shouldSpawn = true;
			_spawnQueue = UseSpawnPoints ? GetQueueInSpawnPoints() : GetQueueInLocations(bot);
			_spawnQueue.HpMultiplier = bot.Description.HpModificator;
			_spawnQueue.DamageMultiplier = bot.Description.DamageModificator;
			bot.CanAimAtOpponent = false;

			return Duration;
		}


		public override void Break(Bot bot, BreakReason reason)
		{
			if (_spawnQueue != null && _spawnQueue.SpawnSlots != null)
			{
				foreach (var spawnSlot in _spawnQueue.SpawnSlots)
				{
					spawnSlot.FreeSlot();
				}
				
			}
			
			base.Break(bot, reason);
		}

		public override void LastInvoke(Bot bot)
		{
			bot.CanAimAtOpponent = true;
			_spawnQueue = null;
		}

		public override void Invoke(Bot bot)
		{
			if (_timer > 0f)
			{
				_timer -= ServerSide.Time.GameTime.DeltaTime;
			}

			if (_timer <= 0f && _shouldSpawn)
			{
				_shouldSpawn = false;
				// Once the queue is handed off it is cleared, so a later Break no longer frees its
				// slots.
				CommandsStreams.Server.OnNext("AISystem.spawnBots", bot.CurrentGame, _spawnQueue);
				_spawnQueue = null;
			}

            var unit = bot.CurrentUnit;
            if(unit != null && AlignRotation)
            {
			    // While AlignRotation is on, the unit is snapped to its slot point's rotation on
			    // every tick, whether or not the spawn has happened.
			    unit.transform.rotation = bot.CurrentSlot.Point.transform.rotation;
            }
		}

		private SpawnQueue GetQueueInSpawnPoints()
		{
			var slots = new List<MapPoint.SlotData>();
			foreach (var map in _spawnPoints)
			{
				// A slot is taken at every listed point, while the count passed on is capped:
				// Count 5 with 3 points passes 3.
				slots.Add(map.TakeFreeSlot());
			}

			return SpawnQueue.CreateInSpawnPoints(BotCodeName, Mathf.Min(Count, _spawnPoints.Count), 
					 FirstDelay, Delay, slots, AffectsWaveLimit, Variables);
		}

		private SpawnQueue GetQueueInLocations(Bot bot)
		{
			var childrenByTag = Utils.FindChildrenByTag(bot.CurrentUnit.transform, SPAWN_TAG, true);
			var locations = new List<SpawnQueue.Location>();
			foreach (var item in childrenByTag)
			{
				locations.Add(new SpawnQueue.Location(item.position, item.rotation, UseRaycast));
			}

			var points = new List<MapPoint>();
			// A pending next slot's point becomes the only target. Otherwise, neighbors with a
			// free slot and no busy related point come first, and the rest follow in their
			// original order.
			var forcedPoint = bot.NextSlot?.Point;
			if (forcedPoint != null)
			{
				points.Add(forcedPoint);
			}
			else
			{
				var neighbors = bot.CurrentSlot.Point.Neighbors;
				if (neighbors.Count > 0)
				{
					points.AddRange(neighbors.OrderBy(point => point.HasFreeSlot() && !point.HasBusyRelated() ? 0 : 1));
				}
			}			

			return SpawnQueue.CreateInLocations(BotCodeName, Count, FirstDelay, Delay, locations, points, 
				AffectsWaveLimit, Variables);
		}

		private void FillSpawnPoints(Bot bot)
		{
			_spawnPoints.Clear();
			var currentMap = bot.CurrentSlot.Point;
			foreach (var point in currentMap.SpawnPoints)
			{
				// Only points for this bot code that still have a free slot qualify.
				if (point.BotCodeName == BotCodeName && point.Point != null && point.Point.HasFreeSlot())
				{
					_spawnPoints.Add(point.Point);
				}
			}
		}
	}

	[AddComponentMenu("AI/Spawn Action")]
	public class SpawnActionDescription : ActionDescription
	{
		public SpawnAction Description;

		public override ActionBase GetAction()
		{
			return Description;
		}
	}
}
