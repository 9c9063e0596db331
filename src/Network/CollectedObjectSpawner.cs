/*
 * Periodically places one collectible pickup for a single player on a single layer, rotating
 * between grenade, first-aid kit and launcher. Update counts a timer down, then picks the next
 * type and a random point for it and creates the prefab through SpawnManager. After a spawn the
 * timer stays at or below zero, so no further pickup appears until a collect event for this
 * spawner and layer resets it. Dispose deactivates the spawned objects still tracked and
 * unsubscribes.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Network.Client;
using ServerSide.Time;
using UnityEngine;
using Yarx;

namespace Network
{
	public class CollectedObjectSpawner : IDisposable
	{
		private readonly List<ConsumableType> _types = new List<ConsumableType>
		{
			ConsumableType.Grenade,
			ConsumableType.FirstAidKit,
			ConsumableType.Launcher,
		};

		private Player _player;
		private Dictionary<ConsumableType, List<Transform>> _collectedObjects;
		private List<GameObject> _spawnedObjects = new List<GameObject>();
		private int _typeIndex;
		private float _spawnTime;
		private float _timer;
		private int _layer;
		private Groups _group;
		private GameObject _prefab;
		 
		private CompositeDisposable _subscriptions;

		public CollectedObjectSpawner(CollectedObjectDescription description, Player player, int layer)
		{
			_collectedObjects = new Dictionary<ConsumableType, List<Transform>>();
			// Range with int bounds excludes the maximum, so the start index is 0, 1 or 2.
			_typeIndex = UnityEngine.Random.Range(0, _types.Count);

			// With no description, the spawn time stays 0 and no points exist, so Update returns
			// at once every time.
			if (description != null)
			{
				_spawnTime = description.SpawnTimer;
				_timer = _spawnTime;
				_group = description.Group;
				_prefab = description.Prefab;
				AddCollectedObjects(ConsumableType.FirstAidKit, description.MedicalKits);
				AddCollectedObjects(ConsumableType.Grenade, description.Grenades);
				AddCollectedObjects(ConsumableType.Launcher, description.Launchers);
			}
			_player = player;
			_layer = layer;

			_subscriptions = new CompositeDisposable();
			_subscriptions.Add(CommandsStreams.Server.Subscribe<ConsumableType, Unit, CollectedObjectSpawner>("CollectedObject.collectObject", OnCollectObject));
		}

		void AddCollectedObjects(ConsumableType type, Transform[] objects)
		{
			// Types without points stay out of the map; their turn fails the lookup and just
			// restarts the timer.
			if (objects != null && objects.Length > 0)
			{
				_collectedObjects.Add(type, new List<Transform>(objects));
			}
		}

		public void Update()
		{
			if (_timer <= 0 || _collectedObjects.Count <= 0)
			{
				return;
			}

			_timer -= GameTime.DeltaTime;
			if (_timer > 0)
			{
				return;
			}

			// Post-increment with wrap: at index 2 this returns Launcher and resets the index to
			// 0.
			var type = _types[_typeIndex++];
			if (_typeIndex >= _types.Count)
			{
				_typeIndex = 0;
			}

			List<Transform> transforms;
			// A type that has no points, or that the player can't spawn, is skipped, and the next
			// type waits one full period.
			if (!_collectedObjects.TryGetValue(type, out transforms) || !_player.SpawnableConsumables.ContainsKey(type) || _player.SpawnableConsumables[type].Count == 0 || transforms.Count == 0)
			{
				_timer = _spawnTime;
				return;
			}

			var transform = transforms.GetRandom();
			// The object is tracked for Dispose, tied to the player's unit and this spawner, and
			// spawned for this player only before Reset.
			SpawnManager.Create(_prefab, gameobject =>
			{
				gameobject.layer = _layer;
				var collectedObject = gameobject.GetComponent<CollectedObject>();
				_spawnedObjects.Add(collectedObject.gameObject);
				collectedObject.CurrentUnit = _player.CurrentUnit;
				collectedObject.Spawner = this;
				collectedObject.transform.position = transform.position;
				SpawnManager.Spawn(gameobject, new List<Player> { _player });
				collectedObject.Reset(transform.position, type, _group);
			});
		}

		public void Remove(GameObject gameObject)
		{
			_spawnedObjects.Remove(gameObject);
		}

		public void Dispose()
		{
			_spawnedObjects.ForEach(item => { item.SetActive(false); });
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void OnCollectObject(ConsumableType type, Unit unit, CollectedObjectSpawner spawner)
		{
			// Only collections on this layer from this spawner restart the countdown.
			if (unit == null || unit.gameObject.layer != _layer || spawner != this)
			{
				return;
			}

			_timer = _spawnTime;
		}
	}
}
