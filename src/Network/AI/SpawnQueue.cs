/*
 * Spawns queued bots one at a time on a timer, each into the next free slot. A slot comes either
 * from a prepared list of scene spawn slots or from a temporary map point built at a given
 * location and linked to a next map point. Update counts the timer down and calls Spawn when it
 * expires. Spawn dequeues a bot, registers it with the AI system and configures it in the spawn
 * callback. Update returns true once the queue is empty or the slots run out.
 */
using System.Collections.Generic;
using static Assets.Prototype.Gameplay.WaveDescription;
using GamePlay.Bezier;

namespace Network.AI
{
	public class SpawnQueue
	{
		/// <summary>
		/// Spawn position and rotation for location mode; UseRaycast drops the position onto the
		/// collider beneath it.
		/// </summary>
		public class Location
		{
			public Location(UnityEngine.Vector3 position, UnityEngine.Quaternion rotation, bool useRaycast)
			{
				Position = position;
				Rotation = rotation;
				UseRaycast = useRaycast;
			}

			public UnityEngine.Vector3 Position { get; private set; }
			public UnityEngine.Quaternion Rotation { get; private set; }
			public bool UseRaycast { get; private set; }
		}

		public string BotCodeName { get; private set; }
		public int Count { get; private set; }
		public float HpMultiplier = 1f;
		public float DamageMultiplier = 1f;
		/// <summary>
		/// Текущие слоты для спавна взятые из LocationSpawner на сцене
		/// </summary>
		public List<MapPoint.SlotData> SpawnSlots { get; private set; }
		/// <summary>
		/// Учитывается ли ограничение на количество загрузок для бота из этой порции спавна.
		/// </summary>
		public bool AffectsWaveLimit { get; private set; }
		/// <summary>
		/// Переменные для создаваемых ботов
		/// </summary>
		public VariableSerial[] Variables { get; private set; }

		private Queue<BotData> _queue = new Queue<BotData>();
		private float _delay;
		private float _timer;
		private int _pointIndex;
		private int _mapPointIndex;
		private List<Location> _locations = new List<Location>();
		private List<MapPoint> _nextPoints;

		private SpawnQueue()
		{ }

		/// <summary>
		/// Location mode: SpawnSlots stays null, so GetSlot builds slots from _locations and links
		/// them round-robin to nextPoints.
		/// </summary>
		public static SpawnQueue CreateInLocations(string botCodeName, int count, float firstDelay, float delay, List<Location> locations, List<MapPoint> nextPoints, bool affectsWaveLimit, VariableSerial[] variables)
		{
			var result = Create(botCodeName, count, firstDelay, delay, affectsWaveLimit, variables);
			result._locations = locations;
			result._nextPoints = nextPoints;
			return result;
		}

		/// <summary>
		/// Spawn-point mode: a non-null SpawnSlots makes GetSlot index straight into this list.
		/// </summary>
		public static SpawnQueue CreateInSpawnPoints(string botCodeName, int count, float firstDelay, float delay, List<MapPoint.SlotData> spawnSlots, bool affectsWaveLimit, VariableSerial[] variables)
		{
			var result = Create(botCodeName, count, firstDelay, delay, affectsWaveLimit, variables);
			result.SpawnSlots = spawnSlots;
			return result;
		}

		private static SpawnQueue Create(string botCodeName, int count, float firstDelay, float delay, bool affectsWaveLimit, VariableSerial[] variables)
		{
			// _timer starts at firstDelay, so only the first spawn waits firstDelay and each later
			// one waits delay.
			return new SpawnQueue()
			{
				BotCodeName = botCodeName,
				Count = count,
				_delay = delay,
				_timer = firstDelay,
				AffectsWaveLimit = affectsWaveLimit,
				Variables = variables,
			};
		}

		public bool Update(float dt, AISystem ai)
		{
			// Example: firstDelay 2, delay 0.5, dt 0.1 gives the first spawn after about 20 ticks
			// and then one every 5 ticks.
			_timer -= dt;

			if (_timer > 0)
				return false;

			_timer = _delay;
			return Spawn(ai);
		}

		public void Enqueue(BotData data)
		{
			_queue.Enqueue(data);
		}

		/// <summary>
		/// Only bots still waiting in the queue are counted, and only when this portion affects the
		/// wave limit.
		/// </summary>
		public int GetAffectsWaveLimitBots()
		{
			return AffectsWaveLimit ? _queue.Count : 0;
		}

		private bool Spawn(AISystem ai)
		{
			// The index advances on every attempt, so the Nth spawn uses slot N and each slot is
			// used at most once.
			var slot = GetSlot(_pointIndex++);

			// True means this queue has finished, either because no bots are left or because no
			// slot is left.
			if (_queue.Count == 0 || slot == null)
			{
				return true;
			}

			var blankBot = _queue.Dequeue();
			ai.AddBot(blankBot);
			ai.SpawnBot(blankBot, slot, slot, true, bot =>
			{
				bot.Name = blankBot.Name;
				bot.StopMove(false);
				bot.AffectsWaveLimit = AffectsWaveLimit;
				bot.Blackboard.InitVariables(Variables);

				// Only enemy bots that count toward the wave limit are announced to the game's
				// clients.
				if (bot.AffectsWaveLimit && bot.Type == Network.Client.Player.PlayerType.Enemy)
				{
					bot.CurrentGame.Broadcast(CommandId.ServerBotSpawn, BotSpawnData.Create(bot));
				}	
			});
			return false;
		}

		private MapPoint.SlotData GetSlot(int index)
		{
			return SpawnSlots != null ? GetSpawnSlot(index) : GetLocationSlot(index);
		}

		private MapPoint.SlotData GetSpawnSlot(int index)
		{
			if (index >= SpawnSlots.Count)
			{
				return null;
			}

			return SpawnSlots[index];
		}

		/// <summary>
		/// Builds a throwaway slot object and a MapPoint with Id -2 at the location, then gives
		/// that point its single slot.
		/// </summary>
		private MapPoint.SlotData GetLocationSlot(int index)
		{
			if (index >= _locations.Count)
			{
				return null;
			}

			var location = _locations[index];
			var slotGO = new UnityEngine.GameObject();
			var pos = location.UseRaycast ? BezierTools.PutDownCollider(location.Position, UnityEngine.Vector3.up) : location.Position;
			var rot = location.Rotation;
			slotGO.transform.SetPositionAndRotation(pos, rot);

			var point = new UnityEngine.GameObject().AddComponent<MapPoint>();
			point.Id = -2;
			point.transform.SetPositionAndRotation(pos, rot);
			point.AddSlot(slotGO.transform, null);

			// If a next point exists, the new point becomes its neighbour, and a spline runs from
			// the slot object to it so the bot has a path off the spawn point.
			var nextPoint = GetNextMapPoint();

			if (nextPoint != null)
			{
				point.Neighbors.Add(nextPoint);
				var points = new List<UnityEngine.GameObject>() { slotGO, nextPoint.gameObject };
				var spline = BezierTools.CreateSpline(points, 0.5f,2,false,null,true, true);
				point.Splines.Add(new MapPoint.SplinePair(nextPoint, spline));
			}

			// Hands out the point's only slot.
			return point.TakeFreeSlot();
		}

		/// <summary>
		/// Round-robin over _nextPoints: with three points, successive calls return 0, 1, 2, 0, and
		/// so on.
		/// </summary>
		private MapPoint GetNextMapPoint()
		{
			if(_nextPoints.Count == 0)
				return null;
			if (_mapPointIndex >= _nextPoints.Count)
				_mapPointIndex = 0;
			return _nextPoints[_mapPointIndex++];
		}
	}
}
