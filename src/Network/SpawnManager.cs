/*
 * Handles object pooling and network spawning as commands on CommandsStreams.Server. The static
 * methods only publish events, and the instance subscribed in the constructor handles them.
 * Reserve and deferred Create requests are queued and drained in UpdateLogic, at most ten of each
 * per call, using SharedPool. Spawn activates an object and, on an active server, spawns it for
 * the given players' connections. It keeps the object in _objects so later player joins and leaves
 * update every spawned object's observers.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using GamePlay;
using ResourceManagment;
using UnityEngine;
using UnityEngine.Networking;
using Yarx;
using Yarx.Subjects;

namespace Network {
    public class SpawnManager : IDisposable, AI.IUpdatable, AI.IHasUpdate {
        /// <summary>
        /// Limit per UpdateLogic call for reserves; skipped requests do not count toward it.
        /// </summary>
        public const int RECERVED_PER_FRAME = 10;
        public const int INSTANCING_PER_FRAME = 10;
        /// <summary>
        /// A prefab whose pool count is already above this is dequeued without reserving.
        /// </summary>
        public const int MAX_RESERVED_INSTANCE = 15;

        public const string EVENT_RESERVE           = "SpawnManager.reserve";
        public const string EVENT_RESERVE_BY_PATH   = "SpawnManager.reserveByPath";
        public const string EVENT_CREATE            = "SpawnManager.create";
        public const string EVENT_CREATE_SYNC       = "SpawnManager.createSync";
        public const string EVENT_SPAWN             = "SpawnManager.spawn";
        public const string EVENT_UNSPAWN           = "SpawnManager.unspawn";
        public const string EVENT_ADD_PLAYERS       = "SpawnManager.addPlayers";
        public const string EVENT_ADD_PLAYER        = "SpawnManager.addPlayer";
        public const string EVENT_REMOVE_PLAYER     = "SpawnManager.removePlayer";
        public const string EVENT_REMOVE_PLAYERS    = "SpawnManager.removePlayers";
        public const string EVENT_SPAWN_UNIT        = "SpawnManager.spawnUnit";

        private CompositeDisposable _subscriptions;

        public SpawnManager() {
            _subscriptions = new CompositeDisposable {
                CommandsStreams.Server.Subscribe<GameObject, int>(EVENT_RESERVE, OnReserve),
                CommandsStreams.Server.Subscribe<string, int>(EVENT_RESERVE_BY_PATH, OnReserveByPath),
                CommandsStreams.Server.Subscribe<GameObject, Action<GameObject>, bool>(EVENT_CREATE, OnCreate),
                CommandsStreams.Server.Subscribe<GameObject, Action<GameObject>>(EVENT_CREATE_SYNC, OnCreateSync),
                CommandsStreams.Server.Subscribe<GameObject, List<Client.Player>>(EVENT_SPAWN, OnSpawn),
                CommandsStreams.Server.Subscribe<GameObject>(EVENT_UNSPAWN, OnUnspawn),
                CommandsStreams.Server.Subscribe<GameObject, List<Client.Player>>(EVENT_ADD_PLAYERS, OnAddPlayers),
                CommandsStreams.Server.Subscribe<GameObject, List<Client.Player>>(EVENT_REMOVE_PLAYERS, OnRemovePlayers),
                CommandsStreams.Server.Subscribe<Client.Player>(EVENT_REMOVE_PLAYER, OnRemovePlayer),
                CommandsStreams.Server.Subscribe<Client.Player>(EVENT_ADD_PLAYER, OnAddPlayer)
            };
        }

        public static void Reserve(GameObject prefab, int count = 1) {
            CommandsStreams.Server.OnNext(EVENT_RESERVE, prefab, count);
        }
        public static void Reserve(string path, int count = 1) {
            CommandsStreams.Server.OnNext(EVENT_RESERVE_BY_PATH, path, count);
        }
        /// <summary>
        /// Without immediately, the request waits in the queue, so callback runs during a later
        /// UpdateLogic call.
        /// </summary>
        public static void Create(GameObject prefab, Action<GameObject> callback, bool immediately = false) {
            CommandsStreams.Server.OnNext(EVENT_CREATE, prefab, callback, immediately);
        }
        /// <summary>
        /// The result is set only if the create handler runs the callback before OnNext returns;
        /// this goes through the non-queued path.
        /// </summary>
        public static GameObject Create(GameObject prefab) {
            GameObject result = null;
            CommandsStreams.Server.OnNext(EVENT_CREATE_SYNC, prefab, (Action<GameObject>)((go) => { result = go; }));
            return result;
        }
        public static void Spawn(GameObject gameobject, List<Client.Player> players) {
            CommandsStreams.Server.OnNext(EVENT_SPAWN, gameobject, players);
        }
        public static void Unspawn(GameObject gameobject) {
            CommandsStreams.Server.OnNext(EVENT_UNSPAWN, gameobject);
        }
        public static void AddPlayers(GameObject gameobject, List<Client.Player> players) {
            CommandsStreams.Server.OnNext(EVENT_ADD_PLAYERS, gameobject, players);
        }
        public static void AddPlayer(Client.Player player) {
            CommandsStreams.Server.OnNext(EVENT_ADD_PLAYER, player);
        }
        public static void RemovePlayers(GameObject gameobject, List<Client.Player> players) {
            CommandsStreams.Server.OnNext(EVENT_REMOVE_PLAYERS, gameobject, players);
        }
        public static void RemovePlayer(Client.Player player) {
            CommandsStreams.Server.OnNext(EVENT_REMOVE_PLAYER, player);
        }


        /// <summary>
        /// A deferred create: the prefab and the callback that receives the pooled instance.
        /// </summary>
        public struct CreateRequest {
            public GameObject Prefab;
            public Action<GameObject> Callback;
        }

        Queue<GameObject> _reserveQueue = new Queue<GameObject>();
        Queue<CreateRequest> _createQueue = new Queue<CreateRequest>();

        /// <summary>
        /// Objects spawned while the server was active; OnAddPlayer and OnRemovePlayer walk this
        /// list.
        /// </summary>
        List<GameObject> _objects = new List<GameObject>();

        /// <summary>
        /// Enqueues the prefab once per requested instance, e.g. count 3 adds three entries.
        /// </summary>
        void OnReserve(GameObject prefab, int count) {
            for (int i = 0; i < count; i++) {
                _reserveQueue.Enqueue(prefab);
            }
        }

        void OnReserveByPath(string path, int count) {
            // A load that yields a null prefab reserves nothing.
            ResourceManager.LoadAsync(path, prefab => {
                if (prefab == null) return;

                OnReserve(prefab, count);
            });
        }

        void OnCreate(GameObject prefab, Action<GameObject> callback, bool immediately) {
            if (immediately) {
                OnCreateSync(prefab, callback);
            } else {
                var request = new CreateRequest {
                    Prefab = prefab,
                    Callback = callback,
                };
                _createQueue.Enqueue(request);
            }
        }

        void OnCreateSync(GameObject prefab, Action<GameObject> callback) {
            callback(Get(prefab));
        }

        /// <summary>
        /// On an active server, resets the connection list to exactly the given players, with none
        /// when players is null. It then spawns the object with its assetId and strips client
        /// components. Without a server, network components are removed and the object just stays
        /// active.
        /// </summary>
        void OnSpawn(GameObject gameObject, List<Client.Player> players) {
            gameObject.SetActive(true);

            if (NetworkServer.active) {
                var connectionIndentity = gameObject.GetComponentAlways<ConnectionIdentity>();
                connectionIndentity.Clear();
                if (players != null) {
                    for (int i = 0; i < players.Count; ++i) {
                        connectionIndentity.AddConnection(players[i].Connection);
                    }
                }

                var id = gameObject.GetComponent<NetworkIdentity>().assetId;
                NetworkServer.Spawn(gameObject, id);
                Server.RemoveClientComponents(gameObject);
                // Tracking here relies on the ConnectionIdentity added by GetComponentAlways
                // above, which OnAddPlayer and OnRemovePlayer fetch with plain GetComponent.
                _objects.Add(gameObject);
            } else {
                Server.RemoveNetworkComponents(gameObject);
            }
        }

        /// <summary>
        /// Unspawns and untracks only with an active server, but deactivates the object in every
        /// case.
        /// </summary>
        void OnUnspawn(GameObject gameObject) {
            if (NetworkServer.active) {
                NetworkServer.UnSpawn(gameObject);
                _objects.Remove(gameObject);
            }

            gameObject.SetActive(false);
        }

        void OnAddPlayers(GameObject gameObject, List<Client.Player> players) {

            if (!NetworkServer.active || players == null) return;

            var connectionIndentity = gameObject.GetComponentAlways<ConnectionIdentity>();
            for (int i = 0; i < players.Count; ++i) {
                connectionIndentity.AddConnection(players[i].Connection);
            }

            // Rebuilds observers so the changed connection list takes effect for this object.
            gameObject.GetComponent<NetworkIdentity>().RebuildObservers(false);
        }

        void OnRemovePlayers(GameObject gameObject, List<Client.Player> players) {

            if (!NetworkServer.active || players == null) {
                return;
            }
            var connectionIndentity = gameObject.GetComponentAlways<ConnectionIdentity>();
            for (int i = 0; i < players.Count; ++i) {
                connectionIndentity.RemoveConnection(players[i].Connection);
            }

            gameObject.GetComponent<NetworkIdentity>().RebuildObservers(false);
        }

        /// <summary>
        /// Removes the player's connection from every tracked object and rebuilds each one's
        /// observers. Nothing happens without a server, player or connection.
        /// </summary>
        void OnRemovePlayer(Client.Player player) {

            if (!NetworkServer.active || player == null || player.Connection == null) {
                return;
            }
            foreach (var entity in _objects) {
                entity.GetComponent<ConnectionIdentity>().RemoveConnection(player.Connection);
                entity.GetComponent<NetworkIdentity>().RebuildObservers(false);
            }
        }

        /// <summary>
        /// Same as OnRemovePlayer but grants the player's connection on every tracked object.
        /// </summary>
        void OnAddPlayer(Client.Player player) {

            if (!NetworkServer.active || player == null || player.Connection == null) {
                return;
            }
            foreach (var entity in _objects) {
                entity.GetComponent<ConnectionIdentity>().AddConnection(player.Connection);
                entity.GetComponent<NetworkIdentity>().RebuildObservers(false);
            }
        }

        /// <summary>
        /// Drops the subscriptions only; queued requests stay and are still drained if UpdateLogic
        /// keeps being called.
        /// </summary>
        public void Dispose() {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        /// <summary>
        /// Reserves run before creates on each call, and neither return value is used.
        /// </summary>
        public void UpdateLogic() {
            Reserve();
            Create();
        }

        bool Reserve() {
            if (_reserveQueue.Count == 0) {
                return false;
            }
            // The i-- keeps a skipped prefab from using a slot. For example, 3 over-limit entries
            // followed by 12 others skip 3, reserve 10 and leave 2 queued.
            for (int i = 0; i < RECERVED_PER_FRAME; i++) {
                if (_reserveQueue.Count == 0) break;
                var dequeue = _reserveQueue.Dequeue();
                if (SharedPool.Instance.Count(dequeue) > MAX_RESERVED_INSTANCE) {
                    i--;
                    continue;
                }
                SharedPool.Instance.Reserve(dequeue);
            }
            return true;
        }

        bool Create() {
            if (_createQueue.Count == 0) {
                return false;
            }
            for (int i = 0; i < INSTANCING_PER_FRAME; i++) {
                if (_createQueue.Count == 0) break;

                var dequeue = _createQueue.Dequeue();
                // When the pool reports nothing ready, Get is still called and the callback still
                // runs, so every dequeued request is answered in this call.
                if (!TryCreate(dequeue)) {
                    dequeue.Callback(Get(dequeue.Prefab));
                }
            }
            return true;
        }
        bool TryCreate(CreateRequest request) {
            // A count of zero sends the caller to its direct Get fallback.
            if (SharedPool.Instance.Count(request.Prefab) == 0) {
                return false;
            }
            var get = Get(request.Prefab);
            request.Callback(get);
            return true;
        }

        private GameObject Get(GameObject prefab) {
            return SharedPool.Instance.Get(prefab);
        }


    }
}
