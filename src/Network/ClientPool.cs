/*
 * Client-side spawn pool that connects command-stream events to Unity networking spawn handlers.
 * The static Register and Unregister methods post events to the main stream, and the subscriptions
 * made in the constructor route them to OnRegister and OnUnregister. OnRegister reserves pool
 * instances, records the prefab by network asset hash and by spawnable index, and installs
 * SpawnObject and UnSpawnObject as handlers. Spawn events resolve a prefab by index, take an
 * instance from SharedPool and hand it to its ISpawnable components, tracking one per net id.
 * Unspawn events notify and stop tracking that component.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using GamePlay;
using RSG.Promises;
using UnityEngine;
using UnityEngine.Networking;
using Yarx;

namespace Network
{
	public class ClientPool: System.IDisposable
	{
		private CompositeDisposable _subscriptions;

		public const string EVENT_REGISTER = "ClientPool.register";
		public const string EVENT_UNREGISTER = "ClientPool.unregister";
		public const string EVENT_SPAWN = "ClientPool.spawn";
		public const string EVENT_UNSPAWN = "ClientPool.unspawn";
		public const string EVENT_UNSPAWN_ALL = "ClientPool.unspawnAll";

		SpawnableObjects _spawnables;
		/// <summary>
		/// _map is keyed by network asset hash for SpawnObject, and _mapIndex by spawnable index
		/// for OnSpawn. _spawn_objects maps a net id to the ISpawnable recorded for it.
		/// </summary>
		Dictionary<NetworkHash128, GameObject> _map = new Dictionary<NetworkHash128, GameObject>();
		Dictionary<int, GameObject> _mapIndex = new Dictionary<int, GameObject>();
		Dictionary<uint, ISpawnable> _spawn_objects = new Dictionary<uint, ISpawnable>();

		public ClientPool()
		{
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<GameObject, int>(EVENT_REGISTER, OnRegister),
				CommandsStreams.Main.Subscribe<GameObject>(EVENT_UNREGISTER, OnUnregister),
				CommandsStreams.Main.Subscribe<bool>(EVENT_UNSPAWN_ALL, OnUnspawnAll),
				CommandsStreams.Main.Subscribe<SpawnData>(EVENT_SPAWN, OnSpawn),
				CommandsStreams.Main.Subscribe<UnspawnData>(EVENT_UNSPAWN, OnUnspawn)
			};

			_spawnables = SpawnableObjects.Get();
		}

		void OnUnspawn(UnspawnData spawn)
		{
			if (_spawn_objects.ContainsKey(spawn.NetId))
			{
				var unit = _spawn_objects[spawn.NetId];
				// The cast to MonoBehaviour makes the comparison use Unity's equality, so a
				// destroyed component counts as null and is only dropped from tracking.
				if (unit as MonoBehaviour != null)
				{
					unit.SetSpawnNetId(0);
					unit.GetGameObject().SetActive(false);
					// keepPlayer is always true on a single unspawn, while OnUnspawnAll passes its
					// argument through.
					unit.SetSetting("keepPlayer", true);
					unit.OnUnspawnOnClient(unit, spawn);
				}
				_spawn_objects.Remove(spawn.NetId);
			}
		}

		void OnSpawn(SpawnData spawn)
		{
			GameObject prefab;
			// The lookup casts spawn.Id to int. An unregistered index is loaded through Resources
			// on every spawn, because the loaded prefab is not stored in _mapIndex.
			if (_mapIndex.ContainsKey((int)spawn.Id))
			{
				prefab = _mapIndex[(int)spawn.Id];
			}
			else
			{
				var path = _spawnables.GetResourcePathByIndex((int)spawn.Id);
				if (path != null)
				{
					prefab = Resources.Load<GameObject>(path);
				}
				else
				{
					Debug.LogError("Fatal error: resource path not found. Index: " + spawn.Id);
					return;
				}
			}

			var gameObject = SharedPool.Instance.Get(prefab);
			gameObject.transform.position = spawn.Position;

			var spawnable = gameObject.GetComponents<ISpawnable>();
			if (spawnable != null && spawnable.Length > 0)
			{
				// Every ISpawnable on the object gets the net id and the spawn call. Only the
				// first is stored, and none is stored if the id is already tracked, so unspawning
				// notifies just that one.
				spawnable.Each(s =>
				{
					s.SetSpawnNetId(spawn.NetId);
					s.OnSpawnOnClient(s, spawn);
					if (!_spawn_objects.ContainsKey(spawn.NetId))
					{
						_spawn_objects.Add(spawn.NetId, s);
					}
				});
			}
			else
				Debug.LogError("ClientSpawnError component ISpawnable not found " + gameObject + " " + spawn.Id);
		}

		public void Dispose()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		/// <summary>
		/// Static, so callers need no instance; the work runs in whichever pool is subscribed to
		/// the main stream.
		/// </summary>
		public static void Register(GameObject prefab, int count = 1)
		{
            CommandsStreams.Main.OnNext(EVENT_REGISTER, prefab, count);
		}

		public static void Unregister(GameObject gameobject)
		{
            CommandsStreams.Main.OnNext(EVENT_UNREGISTER, gameobject);
		}
		
		/// <summary>
		/// Installs handlers for every listed spawnable, so those asset ids can spawn before
		/// Register; SpawnObject then loads them from Resources.
		/// </summary>
		public void Init()
		{
			foreach (var prefab in _spawnables.Objects)
			{
				ClientScene.RegisterSpawnHandler(prefab.AssetId, SpawnObject, UnSpawnObject);
			}
		}

		/// <summary>
		/// Only empties the lookups; installed spawn handlers and pooled objects stay as they are.
		/// </summary>
		public void Clear()
		{
			_mapIndex.Clear();
			_map.Clear();
			_spawn_objects.Clear();
		}

		void OnRegister(GameObject prefab, int count)
		{
            // Reserves only the shortfall: asking for 5 with 3 pooled reserves 2, while 7 pooled
            // gives max(-2, 0) = 0 and reserves nothing.
            count = Mathf.Max(count - SharedPool.Instance.Count(prefab), 0);
			if (count > 0)
			{
				SharedPool.Instance.Reserve(prefab, count);
			}

			NetworkHash128 prefab_guid;
			// AssetId takes priority over NetworkIdentity; a prefab with neither is still reserved
			// but gets no handler.
			var assetId = prefab.GetComponent<AssetId>();
			if (assetId == null)
			{
				var networkIdentity = prefab.GetComponent<NetworkIdentity>();
				if (networkIdentity == null)
				{
					return;
				}
				prefab_guid = networkIdentity.assetId;
			}
			else
			{
				prefab_guid = assetId.NetAssetId;
			}

			// A hash seen before returns here, so the index entry and the handler are set only
			// once per hash.
			if (_map.ContainsKey(prefab_guid))
			{
				return;
			}

			var index = _spawnables.GetIndexByAssetId(prefab_guid);
			_map[prefab_guid] = prefab;
			_mapIndex[index] = prefab;

			ClientScene.RegisterSpawnHandler(prefab_guid, SpawnObject, UnSpawnObject);
		}

        void OnUnregister(GameObject prefab)
        {
            NetworkHash128 prefab_guid;
            var assetId = prefab.GetComponent<AssetId>();
            if (assetId == null)
            {
                var networkIdentity = prefab.GetComponent<NetworkIdentity>();
                if (networkIdentity == null)
                {
                    return;
                }
                prefab_guid = networkIdentity.assetId;
            }
            else
            {
                prefab_guid = assetId.NetAssetId;
            }

            var index = _spawnables.GetIndexByAssetId(prefab_guid);
            _mapIndex.Remove(index);

            Unregister(prefab_guid);
        }
        
        /// <summary>
        /// Unlike OnUnspawn, this neither clears net ids nor deactivates objects. Tracking is
        /// cleared after the loop, because removing entries inside the foreach would throw.
        /// </summary>
        void OnUnspawnAll(bool keepPlayerUnit)
		{
			foreach (var u in _spawn_objects)
			{
				var unit = u.Value;
				if (unit as MonoBehaviour != null)
				{
					unit.SetSetting("keepPlayer", keepPlayerUnit);
					unit.OnUnspawnOnClient(unit, UnspawnData.Create(unit));
				}
			}
			_spawn_objects.Clear();
		}

		private void Unregister(NetworkHash128 assetId)
		{
			_map.Remove(assetId);
			ClientScene.UnregisterSpawnHandler(assetId);
		}

		GameObject SpawnObject(Vector3 position, NetworkHash128 assetId)
		{
			// Prefabs never passed through OnRegister are resolved through the spawnable path and
			// loaded from Resources.
			var prefab = _map.ContainsKey(assetId) ? _map[assetId] : Resources.Load<GameObject>(Utils.GetResourcesPath(_spawnables.GetPath(assetId)));
	
			var gameObject = SharedPool.Instance.Get(prefab);
			gameObject.transform.position = position;
			return gameObject;
		}

		void UnSpawnObject(GameObject spawned)
		{
			// Objects carrying SceneName stay active; all others are only deactivated, not
			// destroyed.
			if (spawned.GetComponent<SceneName>() != null)
			{
				return;
			}
			spawned.SetActive(false);
		}
	}
}
