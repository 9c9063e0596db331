/*
 * Runs one fight and its players on its own physics layer. CreateGame reads the scene's JSON and
 * the local game's battle to build the logic and static roots, the wave descriptions, the World,
 * the AISystem and the WavesManager. Clients are then moved through SendWorld, AssetBundlesLoaded,
 * SendWorldSecondStage, StartWithDelay and Start, with ConnectController tracking each stage. Each
 * frame UpdateLogic drives waves, players, AI and the PVP timer while the fight runs, and drives
 * only the connect controller before that. Stop either reports a fight_finish command over
 * ProxyControlChannel (networked non-single modes on the server) or sends a local finish command.
 * Several games share the static CommandsStreams.Server bus, so most handlers compare the event's
 * layer with Layer before acting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Prototype.Gameplay;
using Assets.Scripts.Common;
using Common;
using Common.Scheduler;
using GamePlay;
using static GamePlay.Grenade;
using MiniJSON;
using Network.AI;
using Network.Client;
using Network.Client.Scores;
using Network.Waves;
using ServerData;
using static ServerData.Fight;
using ServerSide;
using ServerSide.Commands;
using ServerSide.Time;
using Tools;
using UI.Screens.FightPrepare;
using UI.Screens.NewLeague;
using UnityEngine;
using UnityEngine.Networking;
using Yarx;
using Yarx.Subjects;
using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Bot = Network.AI.Bot;
using ServerScene = ServerData.Scene;

namespace Network
{
    /// <summary>
    /// UpdateLogic and LateUpdate are the per-frame entry points that an outside caller invokes.
    /// </summary>
    public class Game : IUpdatable, IHasUpdate
    {
        /// <summary>
        /// While this is true, CheckPveGameFinish returns at once, so a PVE fight cannot end during
        /// a cutscene.
        /// </summary>
        public bool IsPlayingCutScene;
        
        /// <summary>
        /// Set only by Stop and never cleared here. It makes Stop run at most once and stops Start
        /// from running after a close.
        /// </summary>
        public bool IsClose { get; private set; }

        public int Layer { get; private set; }

        public bool Accepted { get; private set; }

        /// <summary>
        /// Inverse of IsRun. Setting this to false sets IsRun to true directly, without the IsClose
        /// check that Start performs.
        /// </summary>
        public bool IsPaused
        {
            get { return !IsRun; }
            set { IsRun = !value; }
        }

        public GameInfo Info { get; private set; }

        /// <summary>
        /// Counts every PlayerInfo entry, including bot entries, while Capacity counts only players
        /// added as PlayerType.Player.
        /// </summary>
        public int MaxCapacity
        {
            get { return Info.Players.Count; }
        }

        public GameMode Mode
        {
            get { return Info.Mode; }
        }

        public World World
        {
            get { return _world; }
        }

        public LocalGameType GameType
        {
            get { return _localGame != null ? _localGame.GetPveType() : LocalGameType.Unknown; }
        }

        public int LocalGameId
        {
            get { return _localGame != null ? _localGame.GetId() : -1; }
        }

        /// <summary>
        /// Unlike GameType and LocalGameId, this does not check _localGame for null. It casts to
        /// BaseFight only when IsBaseDefenceReal holds.
        /// </summary>
        public int BaseFightId
        {
            get { return _localGame.IsBaseDefenceReal() ? ((BaseFight)_localGame).BaseFightId : -1; }
        }

        public WavesManager WavesManager
        {
            get { return _wavesManager; }
        }

        /// <summary>
        /// Keys on the CommandsStreams buses. The constructor subscribes to most of them on the
        /// Server bus, while EVENT_PLAYER_DISCONNCTED is published on the Main bus by Remove.
        /// </summary>
        public const string EVENT_SPAWN = "Game.spawn";
        public const string EVENT_FORCE_STOP_GAME = "Game.forceStop";
        public const string EVENT_FORCE_LOOSE_GAME = "Game.forceLooseGame";
        public const string EVENT_GET_BATTLE = "Game.EventGetBattle";
        public const string EVENT_DESTROY_DESTRUCTIBLE = "Game.destroyDestructible";
        public const string EVENT_SHOULD_SKIP_COOLDOWN = "Game.EventShouldSkipCooldown";
        public const string EVENT_PLAYER_DISCONNCTED = "Game.EventPlayerDisconnected";

        public const string EVENT_SPAWN_OBJECT_MULTY = "Game.spawnObjectMulty";
        public const string EVENT_SPAWN_OBJECT = "Game.spawnObject";
        public const string EVENT_UNSPAWN_OBJECT = "Game.unspawnObject";
        public const string EVENT_GET_GAME_BY_LAYER = "Game.getGameByLayer";

        /// <summary>
        /// Seconds that StopNetworkGame waits before it schedules RemoveBots.
        /// </summary>
        public const float CLOSE_GAME_TIMEOUT = 5f;

        /// <summary>
        /// Grows by GameTime.DeltaTime only while the fight runs, so pauses are not counted. Server
        /// reports use GameTime.Time minus _realStartTime instead.
        /// </summary>
        public float Duration { get; private set; }
        public Battle Battle { get; private set; }
        /// <summary>
        /// Stays -1 until CreateGame sets it. Start sends it to every player.
        /// </summary>
        public int MissionFightIndex { get; private set; }


        /// <summary>
        /// Stays -1 until StopNetworkGame sets it to the PVP reconnect timeout. After that
        /// UpdateLogic counts it down while the game is closed and the value is positive.
        /// </summary>
        public float CloseTimeout { get; private set; }

        /// <summary>
        /// Always holds the logic root, and also holds the static root when not running as the
        /// server. RemoveGame unspawns and destroys every entry.
        /// </summary>
        private List<GameObject> _roots = new List<GameObject>();
        /// <summary>
        /// Set only on the server. RemoveGame does not destroy it; it only detaches this game's
        /// player connections from it.
        /// </summary>
        private GameObject _staticRoot;
        private World _world;
        private AISystem _aiSystem;

        public Server Server
        {
            get { return _server; }
        }

        private CompositeDisposable _subscriptions;
        private Timer _timer;
        /// <summary>
        /// Real players sit at the front (AddPlayer uses AddFirst) and all others are appended, so
        /// FirstOrDefault or Find on this list reaches a real player first.
        /// </summary>
        private readonly List<Player> _players = new List<Player>();
        /// <summary>
        /// A reused copy of _players from GetTempAllPlayers. Loops that may call Remove iterate
        /// this copy instead of the live list.
        /// </summary>
        private readonly List<Player> _tempList = new List<Player>();

        /// <summary>
        /// Ids of players already reported through Leave. It blocks a second fight_leave for the
        /// same player and goes into payloads and GameOverData.
        /// </summary>
        private readonly List<string> _loosedPlayersIds = new List<string>();
        private AcceptData _acceptData;
        private Server _server;
        /// <summary>
        /// Keyed by user id. SetInfo seeds it from Info.Players, and AddPlayer adds entries for any
        /// other ids, such as bots.
        /// </summary>
        private readonly Dictionary<string, PlayerStatistics> _playersStats = new Dictionary<string, PlayerStatistics>();

        /// <summary>
        /// Holds only the ids from Info.Players. The damage reports filter by it, so statistics of
        /// players added later are left out.
        /// </summary>
        private readonly List<string> _playerIds = new List<string>();

        private WavesManager _wavesManager;
        private ILocalGame _localGame;
        /// <summary>
        /// Set in Start. Fight durations sent to the server are measured from it.
        /// </summary>
        private float _realStartTime;
        /// <summary>
        /// Runs in both UpdateLogic and LateUpdate, so scheduled actions such as the delayed
        /// RemoveBots still fire after the game stops.
        /// </summary>
        private Scheduler _scheduler = new Scheduler();

        private ConnectController _connectController;
        private PsiSphereController _psiSphereController;
        private PvpScoreController _pvpScoreController;
        private BulletsSystem _bulletsSystem;
        private DamageZonesController _damageZonesContoller;
        private IntroMovieController _introMovieController;

        private readonly List<CollectedObjectSpawner> _collectedObjectSpawners = new List<CollectedObjectSpawner>();
        /// <summary>
        /// One entry per Groups value, indexed by casting the group to int.
        /// </summary>
        private readonly GroupDamageBonus[] _groupsDamageBonus = new GroupDamageBonus[Utils.GetEnumCount<Groups>()];
        /// <summary>
        /// Net id to unit. SpawnAndSendUnits replays these units to a player who joins late.
        /// </summary>
        private Dictionary<uint, Unit> _units = new Dictionary<uint, Unit>();
        /// <summary>
        /// Net ids in use, kept in ascending order by GetSpawnNetId and trimmed by OnUnspawnObject.
        /// </summary>
        private List<uint> _spawnIds = new List<uint>();

        /// <summary>
        /// Built once by StopNetworkGame or GetGameOverData(Player), then reused with per-player
        /// fields overwritten before each send.
        /// </summary>
        private GameOverData _gameOverData;
        /// <summary>
        /// Keeps the enum's default value until StopNetworkGame receives a winner. GetPlayerStatus
        /// compares against it.
        /// </summary>
        private Groups _winnerGroup;
        /// <summary>
        /// Static scratch slot that GetGameByLayer uses to collect the answer from the bus
        /// callback.
        /// </summary>
        private static Game _retGame;

        /// <summary>
        /// Reachable only through CreateGame. The bus subscriptions made here stay live until
        /// RemoveGame disposes them.
        /// </summary>
        private Game()
        {
            IsRun = false;
            IsClose = false;
            Accepted = false;
            Capacity = 0;
            IsReady = false;
            CloseTimeout = -1;

            MissionFightIndex = -1;

            for (int i = 0; i < _groupsDamageBonus.Length; i++)
            {
                _groupsDamageBonus[i] = new GroupDamageBonus();
            }

            _connectController = new ConnectController(this);
            _bulletsSystem = new BulletsSystem(this);
            _damageZonesContoller = new DamageZonesController(this);

            // Every handler below runs for every live game. The spawn, grenade and layer-lookup
            // handlers filter by Layer; the others, such as force stop and destroy destructible,
            // do not.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Server.Subscribe<GrenadeHit>("Grenade.Explosion", OnGrenadeExplosion),
                CommandsStreams.Server.Subscribe(EVENT_FORCE_STOP_GAME, ForceStopGame),
                CommandsStreams.Server.Subscribe(EVENT_FORCE_LOOSE_GAME, ForceLooseGame),
                CommandsStreams.Server.Subscribe<System.Action<Battle>>(EVENT_GET_BATTLE, OnGetBattle),
                CommandsStreams.Server.Subscribe<int, ISpawnable, List<Player>>(EVENT_SPAWN_OBJECT_MULTY, OnSpawnObjectMulty),
                CommandsStreams.Server.Subscribe<int, ISpawnable>(EVENT_SPAWN_OBJECT, OnSpawnObject),
                CommandsStreams.Server.Subscribe<int, ISpawnable>(EVENT_UNSPAWN_OBJECT, OnUnspawnObject),
                CommandsStreams.Server.Subscribe<ConsumableType, System.Action<bool>>(EVENT_SHOULD_SKIP_COOLDOWN, OnEventShouldSkipCooldown),
                CommandsStreams.Server.Subscribe<int, int>(EVENT_DESTROY_DESTRUCTIBLE, OnDestroyDestructible),
                CommandsStreams.Server.Subscribe<int, System.Action<Game>>(EVENT_GET_GAME_BY_LAYER, OnGetGameByLayer)
            };
        }

        /// <summary>
        /// Builds a game from a match description. It loads the fight's scene, creates the logic
        /// and static roots on the layer, builds wave descriptions and the World, chains the
        /// private setters, and then attaches the AI, the waves manager and, for PVP, the score
        /// controller.
        /// </summary>
        public static Game CreateGame(GameInfo info, int layer, Server server, ILocalGame localGame, int fightIndex = 0)
        {
            var points = new List<MapPoint>();
            var waves = new List<WaveDescription>();
            var storage = server.GetStorage();

            // The battle must be read before the scene JSON, because its SceneKey selects the
            // sub-object of the scene info.
            var battle = localGame.GetBattle(fightIndex);

            var sceneName = localGame.GetScene(fightIndex);
            // First throws if no storage scene has this name.
            ServerScene scene = storage.Scenes.First(pair => pair.Value.Name == sceneName).Value;
            
            var sceneInfo = scene.Info;
            // The scene info is JSON with one object per scene key, and each object has a "waves"
            // list.
            var sceneData = Json.Deserialize(sceneInfo) as Dictionary<string, object>;
            var sceneKey = battle.SceneKey;
            sceneData = sceneData[sceneKey] as Dictionary<string, object>;
            // Each wave entry is cast to a dictionary; entries of other types become null.
            var sceneWaves = (sceneData["waves"] as List<object>).ConvertAll(item => item as Dictionary<string, object>);

            // The logic file name includes the scene key; the static file name is built from the
            // scene name only.
            var logic = SplitSceneManager.GetLogicFilename(sceneName, sceneKey);
            var @static = SplitSceneManager.GetLogicFilename(sceneName);

            var logicRoot = server.CreateLogic(logic, layer);
            // The server loads the static part through CreateStatic without a layer; a client
            // loads it as another logic root on this layer.
            var staticRoot = NetworkServer.active ? server.CreateStatic(@static) : server.CreateLogic(@static,layer);

            // Map points come only from the logic root.
            points.AddRange(logicRoot.GetComponentsInChildren<MapPoint>());

            // The wave count is the larger of the battle's and the scene's counts, and the shorter
            // side passes null for its missing waves. For example, 3 battle waves and 5 scene
            // waves give 5 descriptions, the last two with null battle data.
            var countOfWaves = Math.Max(localGame != null ? localGame.GetBattle(fightIndex).Waves.Count : 0, sceneWaves.Count);

            for (int i = 0; i < countOfWaves; i++)
            {
                var sceneWaveData = i < sceneWaves.Count ? sceneWaves[i] : null;
                var waveData = battle != null && i < battle.Waves.Count ? battle.Waves[i] : null;

                GameObject waveObj = new GameObject();
                WaveDescription spawn = waveObj.AddComponent<WaveDescription>();

                waves.Add(spawn.Init(storage, sceneWaveData, points, waveData));
            }

            Debug.Log(string.Format("FightStarted id: {0}, type: {1}, logic: {2}", info.FightId, info.Mode, sceneKey));

            // The true argument also collects inactive destructibles. Each one is moved onto this
            // game's layer and activated.
            var destructibles = logicRoot.GetComponentsInChildren<Destructable>(true);

            foreach (var destructible in destructibles)
            {
                destructible.gameObject.layer = layer;
                destructible.Activate();
            }

            var world = new World(points, destructibles);
            world.SceneName = sceneName;
            world.LogicPathes.Add(logic);
            world.LogicPathes.Add(@static);

            // Only PVP looks up a size. Other modes give Timer a null size.
            PvpSizes pvpSize = null;

            if (info.Mode == GameMode.PVP)
            {
                pvpSize = storage.PvpSizes.FindValue(sizes => sizes.Id == info.SizeId);
            }
                
            // SetInfo inside this chain seeds _playersStats and _playerIds from Info.Players.
            var game = new Game()
                .SetWorld(world)
                .SetInfo(info)
                .SetServer(server)
                .SetTimer(pvpSize, localGame)
                .SetLayer(layer);

            game._localGame = localGame;
            game.MissionFightIndex = fightIndex;
            game.Battle = battle;

            game._roots.Add(logicRoot);

            // On the server the static root is kept apart so RemoveGame detaches connections
            // instead of destroying it.
            if (NetworkServer.active)
            {
                game._staticRoot = staticRoot;
            }
            else
            {
                game._roots.Add(staticRoot);
            }

            // The AISystem is created first because the WavesManager constructor takes it.
            var aiSystem = new AISystem(game);
            game.SetAISystem(aiSystem);
            game.SetWavesManager(new WavesManager(game, aiSystem, waves.ToArray(), localGame));

            // Only PVP gets a score controller. Every other use of _pvpScoreController checks for
            // null.
            if (info.Mode == GameMode.PVP)
            {
                game._pvpScoreController = new PvpScoreController(game);
            }

            return game;
        }

        /// <summary>
        /// Clears the static slot, then asks every game on the bus. The game whose Layer matches
        /// stores itself through the callback, and the method returns whatever is in the slot after
        /// OnNext returns, or null when no game matched.
        /// </summary>
        public static Game GetGameByLayer(int layer)
        {
            _retGame = null;
            CommandsStreams.Server.OnNext(EVENT_GET_GAME_BY_LAYER, layer, (Action<Game>)GetGameCallback);
            return _retGame;
        }

        /// <summary>
        /// Static target of the delegate that GetGameByLayer passes on the bus.
        /// </summary>
        private static void GetGameCallback(Game game)
        {
            _retGame = game;
        }

        /// <summary>
        /// Answers only when the asked layer is this game's layer.
        /// </summary>
        private void OnGetGameByLayer(int layer, Action<Game> callback)
        {
            if (layer == Layer)
            {
                callback(this);
            }
        }

        /// <summary>
        /// Marks the first non-null player (the first real one, given the list order) as
        /// surrendered. It credits the first alive bot as killer when one exists, then stops the
        /// game with Red as winner.
        /// </summary>
        private void ForceLooseGame()
        {
            var botKiller = Players.FirstOrDefault(somePlayer => somePlayer is Bot && somePlayer.Alive);
            var targetPlayer = Players.FirstOrDefault(somePlayer => somePlayer != null);

            if (targetPlayer != null)
            {
                targetPlayer.Surrendered = true;
                if (botKiller != null)
                {
                    targetPlayer.FillTargetStatisticOnDie(botKiller);
                }
            }

            Stop(Groups.Red);
        }

        /// <summary>
        /// Marks the player surrendered and records a kill only when an alive bot exists. Remove
        /// then runs in every case; a player not in the list makes it return at once.
        /// </summary>
        public void Surrendering(Player player)
        {
            var botKiller = Players.FirstOrDefault(somePlayer => somePlayer is Bot && somePlayer.Alive);

            if (player != null && botKiller != null)
            {
                player.Surrendered = true;
                player.FillTargetStatisticOnDie(botKiller);
            }
            
            Remove(player);
        }

        /// <summary>
        /// Has no layer filter, so with several games the callback runs once for each of them.
        /// </summary>
        private void OnGetBattle(Action<Battle> callback)
        {
            callback(Battle);
        }

        /// <summary>
        /// Skips cooldowns for every consumable in the first mission, and only for launchers in the
        /// missile tutorial mission.
        /// </summary>
        private void OnEventShouldSkipCooldown(ConsumableType consumableType, Action<bool> callback)
        {
            var storage = _server.GetStorage();
            if (IsFirstMission())
            {
                callback(true);
                return;
            }
            if (LocalGameId == storage.GameSettings.MissileTutorialMission.Id && consumableType == ConsumableType.Launcher)
            {
                callback(true);
                return;
            }

            callback(false);
        }

        public bool IsFirstMission()
        {
            var storage = _server.GetStorage();
            return LocalGameId == storage.Settings.FirstMission.Id;
        }

        /// <summary>
        /// Creates a bot for each PlayerInfo entry with a non-empty BotId.
        /// </summary>
        public void CreatePvpBots()
        {
            var infos = Info.Players.FindAll(player => !string.IsNullOrEmpty(player.BotId));
            foreach (var info in infos)
            {
                CreateBot(info, info.BotId);
            }
        }

        /// <summary>
        /// Gives the info a fresh AuthKey, finds the storage bot whose Id in string form equals
        /// botId, and builds its wave data with health taken from the "HP" skill, truncated to int.
        /// The bot is then activated and added like any player.
        /// </summary>
        public Bot CreateBot(PlayerInfo info, string botId)
        {
            var storage = _server.GetStorage();
            // A new GUID each call, so a repeated call replaces the key.
            info.AuthKey = Guid.NewGuid().ToString();

            var botDescription = new List<ServerData.Bot>();

            foreach (var botPair in storage.Bots)
            {
                botDescription.Add(botPair.Value);
            }

            // Compares ids as strings. For example, botId "12" matches a storage bot with Id 12.
            var storageBot = botDescription.Find(item => item.Id.ToString() == botId);
            var wavesBotData = new WaveDescription.BotData(storageBot.Id, storageBot.Name, 1, botDescription, storage, false);

            // Sets the description's type to Player before Bot.Create reads it.
            wavesBotData.Type = Player.PlayerType.Player;
            wavesBotData.Info.Health = (int)info.GetSkillValue("HP");

            var bot = Bot.Create(this, wavesBotData, info);
            bot.IsActive = true;
            AddPlayer(bot);
            return bot;
        }

        private Game SetWorld(World world)
        {
            _world = world;
            return this;
        }

        private Game SetServer(Server server)
        {
            _server = server;
            return this;
        }

        private Game SetTimer(PvpSizes pvpSize, ILocalGame localGame)
        {
            _timer = new Timer(pvpSize, localGame);
            return this;
        }

        /// <summary>
        /// Every info's UserId gets a fresh statistics object and is recorded in _playerIds. A
        /// duplicate id resets its statistics and appears twice in _playerIds.
        /// </summary>
        private Game SetInfo(GameInfo info)
        {
            Info = info;
            foreach (var playerInfo in Info.Players)
            {
                _playersStats[playerInfo.UserId] = new PlayerStatistics();
                _playerIds.Add(playerInfo.UserId);
            }

            return this;
        }

        private Game SetLayer(int layer)
        {
            Layer = layer;
            return this;
        }

        /// <summary>
        /// Tears the game down. It detaches connections from the shared static root, disposes
        /// spawners, stops AI, removes player units, unspawns and destroys the owned roots, then
        /// disposes the waves manager, the controllers and the bus subscriptions.
        /// </summary>
        public void RemoveGame()
        {
            // Uses Unity's object truth test, so a destroyed static root is skipped as well as a
            // null one.
            if (_staticRoot)
            {
                var cIdentity = _staticRoot.GetComponent<ConnectionIdentity>();

                foreach (var player in _players)
                {
                    cIdentity.RemoveConnection(player.Connection);
                }

                cIdentity.RemoveUnusedConnections();
                _staticRoot.GetComponent<NetworkIdentity>().RebuildObservers(false);
            }

            // Spawners are disposed and cleared before roots are destroyed.
            _collectedObjectSpawners.ForEach(Utils.Dispose);
            _collectedObjectSpawners.Clear();

            if (_aiSystem != null)
            {
                _aiSystem.Stop();
            }

            foreach (var player in _players)
            {
                player.RemoveUnit();
            }

            // Each root is unspawned before it is destroyed.
            foreach (var root in _roots)
            {
                SpawnManager.Unspawn(root);
                Object.Destroy(root);
            }

            _units.Clear();
            _roots.Clear();

            _wavesManager.Dispose();

            if (_pvpScoreController != null)
            {
                _pvpScoreController.Dispose();
            }

            Utils.DisposeAndSetNull(ref _bulletsSystem);
            Utils.DisposeAndSetNull(ref _pvpScoreController);
            Utils.DisposeAndSetNull(ref _psiSphereController);
            // After this, bus events no longer reach this game.
            Utils.DisposeAndSetNull(ref _subscriptions);
            Utils.DisposeAndSetNull(ref _introMovieController);
            Utils.DisposeAndSetNull(ref _damageZonesContoller);
        }

        /// <summary>
        /// Ignores explosions on other layers and explosions while the fight is not running.
        /// </summary>
        private void OnGrenadeExplosion(GrenadeHit hit)
        {
            if (Layer != hit.Layer || !IsRun)
            {
                return;
            }

            _world.ApplyGrenadeExplosion(hit, this);
        }

        /// <summary>
        /// Passes a callback that does nothing and null for the last argument.
        /// </summary>
        public void SpawnDestructible(GameObject prefab, Transform transform)
        {
            _wavesManager.SpawnDestructible(prefab, transform, _ => { }, null);
        }

        /// <summary>
        /// Has no layer filter: one EVENT_FORCE_STOP_GAME stops every live game with Blue as
        /// winner.
        /// </summary>
        private void ForceStopGame()
        {
            Stop(Groups.Blue);
        }

        /// <summary>
        /// Publishes on the Server bus. Only the game whose Layer equals the layer argument spawns
        /// the object, and only to the listed players.
        /// </summary>
        public static void SpawnObject(int layer, ISpawnable spawnableData, List<Player> list)
        {
            CommandsStreams.Server.OnNext(EVENT_SPAWN_OBJECT_MULTY, layer, spawnableData, list);
        }

        public static void SpawnObject(int layer, ISpawnable spawnableData)
        {
            CommandsStreams.Server.OnNext(EVENT_SPAWN_OBJECT, layer, spawnableData);
        }

        public static void UnspawnObject(int layer, ISpawnable spawnableData)
        {
            CommandsStreams.Server.OnNext(EVENT_UNSPAWN_OBJECT, layer, spawnableData);
        }

        /// <summary>
        /// Brings a joining player up to date. For each known unit it sends spawn data and the
        /// unit's state, and collects every animator state into one frame. It then sends that frame
        /// as one priority-reliable message stamped with the network time.
        /// </summary>
        public void SpawnAndSendUnits(Player player)
        {
            if (_units.Count == 0)
            {
                return;
            }

            var writer = new AnimatorFrame();
            foreach (var pair in _units)
            {
                var unit = pair.Value;
                player.Send(SpawnData.MsgType, SpawnData.Create(unit));
                unit.State.SendState(player);
                unit.PutAnimatorState(writer);
            }

            // The buffer is sized from the frame. ToBytes gets the buffer and its length by
            // reference, and the length it leaves is the one sent.
            var buffer = new byte[writer.CalculateBufferSize()];
            int bufferSize = buffer.Length;
            writer.ToBytes(ref buffer, ref bufferSize);

            // Returns early when no units exist, so an empty frame is never sent.
            player.SendPriorityReliable(AnimatorStateData.MsgType, AnimatorStateData.Create(buffer, bufferSize, NetworkTransport.GetNetworkTimestamp()));
        }

        /// <summary>
        /// Returns the smallest positive id not in use. The loop walks the sorted list while the
        /// entries equal 1, 2, 3 and so on, and stops at the first gap. For example, [1,2,4] yields
        /// 3, which is inserted at index 2, giving [1,2,3,4]; an empty list yields 1.
        /// </summary>
        public uint GetSpawnNetId()
        {
            uint newId = 1;

            for (int i = 0; i < _spawnIds.Count; ++i)
            {
                if (newId != _spawnIds[i])
                {
                    break;
                }

                ++newId;
            }

            // Inserting at newId - 1 keeps the list sorted, because the loop has confirmed that
            // the entries before that index are exactly 1 to newId - 1.
            _spawnIds.Insert((int) newId - 1, newId);
            return newId;
        }

        /// <summary>
        /// Spawns an object for a chosen set of players. Unlike OnSpawnObject, it does not change
        /// the object's layer.
        /// </summary>
        private void OnSpawnObjectMulty(int layer, ISpawnable spawnable, List<Player> players)
        {
            if (layer != Layer)
            {
                return;
            }

            // The net id is assigned on clients too, before the server-only branch, so
            // SpawnData.Create can read it.
            SetSpawnNetId(spawnable.GetGameObject());

            // Only the server strips client components, runs the spawnable's server hook and sends
            // spawn messages.
            if (NetworkServer.active)
            {
                Server.RemoveClientComponents(spawnable.GetGameObject());

                var data = SpawnData.Create(spawnable);
                
                spawnable.OnSpawnOnServer(this, data, spawnable);
                
                foreach (var player in players)
                {
                    player.Send(SpawnData.MsgType, data);
                }
                
            }
        }

        /// <summary>
        /// Same flow as OnSpawnObjectMulty, but it also moves the object onto the game layer and
        /// broadcasts to all players.
        /// </summary>
        private void OnSpawnObject(int layer, ISpawnable spawnable)
        {
            if (layer != Layer)
            {
                return;
            }
            SetSpawnNetId(spawnable.GetGameObject());
            // Runs on server and client alike.
            spawnable.GetGameObject().layer = layer;

            if (NetworkServer.active)
            {
                Server.RemoveClientComponents(spawnable.GetGameObject());

                var data = SpawnData.Create(spawnable);
                
                spawnable.OnSpawnOnServer(this, data, spawnable);
                
                this.Broadcast(SpawnData.MsgType, data);
            }
        }

        /// <summary>
        /// Releases the object's net id, has the server notify every player, then deactivates the
        /// object on both sides instead of destroying it.
        /// </summary>
        private void OnUnspawnObject(int layer, ISpawnable spawnable)
        {
            if (layer != Layer)
            {
                return;
            }

            // Removing an id from the sorted list leaves it sorted, and GetSpawnNetId will hand
            // that id out again.
            _spawnIds.Remove(spawnable.GetSpawnNetId());

            if (NetworkServer.active)
            {
                var data = UnspawnData.Create(spawnable);
                spawnable.OnUnspawnOnServer(this, data);
                this.Broadcast(UnspawnData.MsgType, data);
            }

            // Deactivation happens even when not running as the server.
            spawnable.GetGameObject().SetActive(false);
        }

        /// <summary>
        /// All ISpawnable components on one GameObject share a single net id.
        /// </summary>
        private void SetSpawnNetId(GameObject gameObject)
        {
            var spawnables = gameObject.GetComponents<ISpawnable>();
            // The id is taken before the components are checked, so an object without ISpawnable
            // components still reserves an id.
            uint netId = GetSpawnNetId();

            if (spawnables != null && spawnables.Length > 0)
            {
                foreach (var spawnable in spawnables)
                {
                    spawnable.SetSpawnNetId(netId);
                }
            }
        }


        public List<Player> Players
        {
            get { return _players; }
        }

        public void SetWavesManager(WavesManager wavesManager)
        {
            _wavesManager = wavesManager;
        }

        public void SetAISystem(AISystem system)
        {
            _aiSystem = system;
        }

        /// <summary>
        /// Enables bot animators only while at least one real player is alive, which matches
        /// UpdateLogic skipping bot updates in that case.
        /// </summary>
        public void OnAlivePlayersCountChanged()
        {
            var aliveRealPlayerCount = _players.Count(player => player.Alive && player.Type == Player.PlayerType.Player);

            var bots = _players.FindAll(item => item is Bot);
            bots.ForEach(player =>
            {
                if (player.CurrentUnit != null && player.CurrentUnit.Animator != null)
                {
                    player.CurrentUnit.Animator.enabled = aliveRealPlayerCount > 0;
                }
            });
        }

        /// <summary>
        /// Registers a player with the bullets system, the score controller (PVP only) and the
        /// statistics table. Capacity counts only PlayerType.Player entries.
        /// </summary>
        public void AddPlayer(Player player)
        {
            // Real players go to the front of the list; bots and allies go to the back.
            if (player.Type == Player.PlayerType.Player)
            {
                Capacity++;
                _players.AddFirst(player);
            }
            else
            {
                _players.Add(player);
            }

            _pvpScoreController?.OnAddPlayer(player);

            _bulletsSystem.AddHandler(player.Id, player);

            // Keeps statistics seeded from Info.Players, so a reconnecting player keeps earlier
            // numbers.
            if (!_playersStats.ContainsKey(player.Id))
            {
                _playersStats.Add(player.Id, new PlayerStatistics());
            }
        }

        /// <summary>
        /// Adds every current player's connection to the root's ConnectionIdentity and rebuilds its
        /// network observers. A root without a ConnectionIdentity is left as is.
        /// </summary>
        private void UpdateRoot(GameObject root)
        {
            var identity = root.GetComponent<ConnectionIdentity>();
            if (identity == null)
            {
                return;
            }

            foreach (var player in Players)
            {
                identity.AddConnection(player.Connection);
            }

            root.GetComponent<NetworkIdentity>().RebuildObservers(false);
        }

        /// <summary>
        /// The AI system adds the bot in the Blue group.
        /// </summary>
        public Bot AddAlly(string name, WaveDescription.BotData data)
        {
            return _aiSystem.AddBot(name, data, Groups.Blue);
        }

        /// <summary>
        /// Takes a player out of the fight. Real players first get a fight_leave report unless the
        /// game is closed. A running unit is destroyed through a full-health explosion hit; during
        /// connection the player's info is dropped instead. If checkPlayers is set and no non-bot
        /// remains, the game stops.
        /// </summary>
        public void Remove(Player player, bool checkPlayers = true)
        {
            if (!_players.Contains(player))
            {
                return;
            }

            // Leave only reports in COOP and PVP, and only once per player id.
            if (!IsClose && player.Type == Player.PlayerType.Player)
            {
                Debug.Log("Leave player (game) " + player.Id);
                Leave(player);
            }

            // The self-hit deals the player's full health, so the normal death handling runs
            // before the player is taken off the list.
            if (IsRun && player.CurrentUnit != null)
            {
                player.HitImpl(HpData.CreateExplosion(-1, player.CurrentUnit.transform.position, player.FullHealth, 0, player.FullHealth, string.Empty, player.Id, null, new Vector3(), DamageTypeCode.Explosive));
            }
            else
            {
                // During connection the PlayerInfo is also removed, which lowers MaxCapacity.
                if (_connectController.IsConnecting())
                {
                    Info.Players.RemoveAll(item => player.Id == item.UserId);
                }
            }

            _players.Remove(player);

            if (player.Type == Player.PlayerType.Player)
            {
                Capacity--;
            }

            // RemoveBots passes false here, so removing bots never triggers another Stop.
            if (checkPlayers)
            {
                if (_players.Find(item => !(item is Bot)) == null)
                {
                    RemoveBots();
                    Stop();
                }
            }

            player.RemoveUnit();

            // Published on the Main bus, not the Server bus.
            CommandsStreams.Main.OnNext(EVENT_PLAYER_DISCONNCTED, player.Id);
        }

        public int Capacity { get; private set; }

        public void Broadcast<T>(short msgType, T data) where T : BaseData, new()
        {
            foreach (var player in _players)
            {
                player.Send(msgType, data);
            }
        }

        /// <summary>
        /// Sends only to players for whom isSend returns true.
        /// </summary>
        public void Broadcast<T>(short msgType, T data, Predicate<Player> isSend) where T : BaseData, new()
        {
            foreach (var player in _players)
            {
                if (isSend(player))
                {
                    player.Send(msgType, data);
                }
            }
        }

        public bool Contains(Player player)
        {
            return _players.IndexOf(player) >= 0;
        }

        public bool IsReady { get; private set; }

        /// <summary>
        /// Full once the real players added reach the number of entries in Info.Players. For
        /// example, 3 entries and a Capacity of 3 make it full.
        /// </summary>
        public bool IsFull()
        {
            return MaxCapacity <= Capacity;
        }

        /// <summary>
        /// Ends the fight once. It closes the connection state and puts every player in its dead
        /// state, then reports the result through the network path or the local path. Autotest
        /// games stop without any report.
        /// </summary>
        public void Stop(Groups? winnerGroup = null, bool sendFinishFight = true)
        {
            if (IsClose)
            {
                return;
            }

            IsRun = false;
            IsClose = true;
            // The second argument is 0 here and 80 or 20 in SendWorld and SendWorldSecondStage.
            _connectController.SetState(ConnectState.Close, 0);

            for (int i = 0; i < _players.Count; i++)
            {
                var player = _players[i];

                player.ChangeState(player.DeadState);
            }

            // Autotest games skip every result report.
            if (Info.IsAutotestGame)
            {
                return;
            }

            // A networked result is sent only when running as the server and the mode is not
            // Single. Clients and Single mode take the local path.
            if (Mode != GameMode.Single && NetworkServer.active)
            {
                StopNetworkGame(winnerGroup);
            }
            else
            {
                StopLocalGame(winnerGroup, sendFinishFight);
            }
        }

        /// <summary>
        /// Lists total damage for ids from Info.Players only, and tags every entry as Blue.
        /// </summary>
        private List<GameOverData.DamagePercentInfo> GetPlayersDamagePercent()
        {
            var players = new List<GameOverData.DamagePercentInfo>();

            foreach (var pair in _playersStats)
            {
                if (!_playerIds.Contains(pair.Key))
                {
                    continue;
                }

                players.Add(new GameOverData.DamagePercentInfo
                {
                    PlayerId = pair.Key,
                    Damage = pair.Value.TotalDamage,
                    Group = Groups.Blue
                });
            }

            return players;
        }

        private List<object> GetPlayersDamage()
        {
            var players = new List<object>();

            foreach (var pair in _playersStats)
            {
                if (!_playerIds.Contains(pair.Key))
                {
                    continue;
                }

                players.Add(new Dictionary<string, object>
                {
                    {"playerId", pair.Key},
                    {"damage", pair.Value.TotalDamage},
                    {"groups", (int) Groups.Blue}
                });
            }

            return players;
        }

        /// <summary>
        /// Always applies the weapon usage time. In COOP and PVP it then, once per player, sends
        /// fight_leave to the proxy and a leave GameOver message to the player.
        /// </summary>
        public void Leave(Player player, bool lose = false)
        {
            player.ApplyUsageTimeDiffToCurrentWeapon();

            // Other modes return after the usage time is applied.
            if (Mode != GameMode.COOP && Mode != GameMode.PVP)
            {
                return;
            }
            // A repeat call for the same id sends nothing.
            if (_loosedPlayersIds.Contains(player.Id))
            {
                return;
            }

            _loosedPlayersIds.Add(player.Id);

            PlayerInfo playerInfo = Info.Players.Find(info => info.UserId == player.Id);

            Leave(playerInfo, lose);

            GameOverData gameOverData = GetLeaveGameOverData(player);

            player.Send(MsgType.GameOver, gameOverData);
        }

        /// <summary>
        /// Marks the leaver's statistics as left and sends fight_leave with one entry per Info
        /// player. Only the leaver's entry carries statistics and a reason.
        /// </summary>
        public void Leave(PlayerInfo playerInfo, bool lose)
        {
            PlayerStatistics statistics = GetPlayerStatistics(playerInfo.UserId);

            statistics.Leaved = true;

            var data = new List<object>();

            foreach (var info in Info.Players)
            {
                var playerData = new Dictionary<string, object>
                {
                    {"id", info.UserId},
                    {"rating", info.Rating},
                    {"team", (int) info.Group},
                    {"isAlly", info.IsAlly}
                };

                // statsRequired is true only for the leaving player, and it also fills the "leave"
                // flag.
                bool statsRequired = info.UserId == playerInfo.UserId;

                if (info.BotId.IsNonEmpty())
                {
                    playerData.Add("botId", info.BotId);
                }
                
                if (statsRequired)
                {
                    playerData.Add("money", statistics.MoneySpent.ToDictionary());
                    playerData.Add("items", statistics.UsedItems.ToDictionary());
                    playerData.Add("itemsCollected", statistics.ItemsCollected.ToDictionary());
                    playerData.Add("killedBots", statistics.KilledBots.ToDictionary());
                    playerData.Add("killHeadshot", statistics.HeadshotKills);
                    playerData.Add("killWithPsiPower", statistics.KillsWithPsiPower);
                    playerData.Add("weaponKills", statistics.WeaponKills.ToDictionary());
                    playerData.Add("payload", GetPayload(GameOverData.Status.Defeat, LocalGameId, statistics));

                    var itemsDamage = new Dictionary<string, object>();

                    foreach (var pair in statistics.ItemsDamage)
                    {
                        itemsDamage.Add(pair.Key.ToString(), pair.Value);
                    }

                    if (itemsDamage.Count > 0)
                    {
                        playerData.Add("itemsDamage", itemsDamage);
                    }
                }

                playerData.Add("leave", statsRequired);

                if (statsRequired)
                {
                    // "lose" wins over "disconnect", which wins over "exit". For example, lose
                    // false with Disconnected true gives "disconnect".
                    string reason = lose ? "lose" : playerInfo.Disconnected ? "disconnect" : "exit";
                    playerData.Add("reason", reason);
                }

                data.Add(playerData);
            }

            var command = new Dictionary<string, object>
            {
                {"event", "fight_leave"},
                {"data", CreatePlayersCommandData(data)}
            };

            ProxyControlChannel.Send(JsonUtils.Serialize(command));
        }

        private Dictionary<string, object> GetPayload(GameOverData.Status status, int gameId, PlayerStatistics stats)
        {
            return new Dictionary<string, object>
            {
                {"status", (int) status},
                {"gameId", gameId},
                {"killerId", stats.LastKillerId},
                {"killerBotId", stats.LastKillerBotId},
                {"damageInfo", GetPlayersDamage()},
                {"loosedPlayersIds", _loosedPlayersIds.ConvertAll(item => (object) item)}
            };
        }

        /// <summary>
        /// Any mode other than PVP is reported as "terror". If the fight never started,
        /// _realStartTime is 0 and duration equals GameTime.Time.
        /// </summary>
        private Dictionary<string, object> CreatePlayersCommandData(List<object> playersData)
        {
            return new Dictionary<string, object>
            {
                {"fightId", Info.FightId},
                {"fightIndex", Info.FightIndex},
                {"sizeId", Info.SizeId},
                {"users", playersData},
                {"fightType", Mode == GameMode.PVP ? "pvp" : "terror"},
                {"duration", GameTime.Time - _realStartTime}
            };
        }

        /// <summary>
        /// An unknown id gets a new object that is not stored, so changes made to it are not kept.
        /// </summary>
        public PlayerStatistics GetPlayerStatistics(string playerId)
        {
            return _playersStats.ContainsKey(playerId) ? _playersStats[playerId] : new PlayerStatistics();
        }

        /// <summary>
        /// Server-side result. It starts the reconnect countdown, sends each human player its own
        /// GameOver status, reports a fight_finish entry for every Info player to the proxy, and
        /// schedules bot removal CLOSE_GAME_TIMEOUT seconds later.
        /// </summary>
        private void StopNetworkGame(Groups? winnerGroup)
        {
            CloseTimeout = Storage.GetStorage().PvpSettings.ReconnectTimeout;
            if (winnerGroup.HasValue)
            {
                _winnerGroup = winnerGroup.Value;
            }

            // This replaces any earlier cached GameOverData.
            _gameOverData = GetGameOverData();

            // The same object is sent to each player, with status and bot killer set again before
            // each send.
            foreach (var player in _players)
            {
                if (player is Bot)
                {
                    continue;
                }

                player.ApplyUsageTimeDiffToCurrentWeapon();

                _gameOverData.SetStatus(GetPlayerStatus(player));
                _gameOverData.SetBotKillerId(player);
                player.Send(MsgType.GameOver, _gameOverData);
            }

            float gameDuration = GameTime.Time - _realStartTime;
            var command = new Dictionary<string, object>();
            var playersData = new List<object>();

            foreach (PlayerInfo playerInfo in Info.Players)
            {
                PlayerStatistics statistics = GetPlayerStatistics(playerInfo.UserId);

                var data = new Dictionary<string, object>();
                data["id"] = playerInfo.UserId;
                data["leave"] = statistics.Leaved;
                data["items"] = statistics.UsedItems.ToDictionary();
                data["itemsCollected"] = statistics.ItemsCollected.ToDictionary();
                data["weaponStat"] = statistics.WeaponUsageTimes.ToDictionary();
                data["duration"] = gameDuration;

                if (Mode == GameMode.PVP || Mode == GameMode.COOP)
                {
                    Player player = _players.Find(item => item.Id == playerInfo.UserId);

                    // A null winnerGroup never matches, so a stop without a winner reports every
                    // player as a loser.
                    bool isWinner = winnerGroup == playerInfo.Group && winnerGroup != null && player != null && player.Alive;

                    if (Mode == GameMode.COOP)
                    {
                        data["completed"] = PveStatisticsHelper.GetTotalDamage(this);
                        data["companionDamage"] = PveStatisticsHelper.GetPveCompanionDamage(this, playerInfo.UserId);

                        if (player != null)
                        {
                            PlayerStatistics playerStatistics = player.GetStatistics();
                            FinishFightCommand.FillKillerBotIdAndWaveIndexAndTop3Damagers(playerStatistics, player.Alive, WavesManager.Waves.Count, data);
                        }
                    }

                    data["needSwitchWeapon"] = player != null && playerInfo.PrimaryWeaponId != player.Weapon.Id;
                    data["winner"] = isWinner;
                    // Teams are sent one-based: group value 0 becomes team 1.
                    data["team"] = (int) playerInfo.Group + 1;
                    data["isAlly"] = playerInfo.IsAlly;

                    // Ally entries send an empty weapon-usage map.
                    if (playerInfo.IsAlly)
                    {
                        data["weaponStat"] = new Dictionary<string, object>();
                    }

                    data["rating"] = playerInfo.Rating;
                    data["killsCount"] = statistics.KillsCount;
                    data["deathCount"] = statistics.DeathCount;
                    data["points"] = statistics.KillPoints;
                    data["grenadeKillsCount"] = statistics.GrenadeKills;
                    data["hpLost"] = statistics.TotalReceivedDamage;
                    // Winners report the waves manager's current wave; others report the wave kept
                    // in their statistics.
                    data["wave"] = isWinner ? _wavesManager.CurrentWaveIndex : statistics.Wave;
                    data["killedBy"] = statistics.KilledBy;
                    data["resurrections"] = statistics.ResurrectsCount;

                    GameOverData.Status status = isWinner ? GameOverData.Status.Victory : GameOverData.Status.Defeat;
                    data.Add("payload", GetPayload(status, LocalGameId, statistics));

                    if (!string.IsNullOrEmpty(playerInfo.BotId))
                    {
                        data.Add("botId", int.Parse(playerInfo.BotId));
                    }
                }

                data["boss"] = 0;
                data["damage"] = statistics.TotalDamage;
                data.Add("money", statistics.MoneySpent.ToDictionary());
                data.Add("killedBots", statistics.KilledBots.ToDictionary());
                data.Add("weaponKills", statistics.WeaponKills.ToDictionary());
                data.Add("killWithBarrel", statistics.KillsWithBarrel);
                data.Add("healed", statistics.TotalHeal);
                data.Add("killHeadshot", statistics.HeadshotKills);
                data.Add("killWithExplosion", statistics.TotalExplosionKills);
                data.Add("bloodyKillsCount", statistics.BloodyKills);
                data.Add("killWithPsiPower", statistics.KillsWithPsiPower);

                var itemsDamage = new Dictionary<string, object>();

                foreach (var pair in statistics.ItemsDamage)
                {
                    itemsDamage.Add(pair.Key.ToString(), pair.Value);
                }

                if (itemsDamage.Count > 0)
                {
                    data.Add("itemsDamage", itemsDamage);
                }

                var combos = new Dictionary<string, object>();

                foreach (var pair in statistics.Combos)
                {
                    combos.Add(pair.Key.ToString(), pair.Value);
                }

                if (combos.Count > 0)
                {
                    data.Add("combo", combos);
                }

                playersData.Add(data);
            }

            var writedData = CreatePlayersCommandData(playersData);

            command.Add("event", "fight_finish");
            command.Add("data", writedData);

            ProxyControlChannel.Send(Json.Serialize(command, false));

            // Bots stay in the game until this delay passes, then they are removed without a new
            // Stop.
            _scheduler.ScheduleAction(ScheduledActionFactory.CreateActionAtTime(RemoveBots, GameTime.Time + CLOSE_GAME_TIMEOUT));
        }

        /// <summary>
        /// Always built with Victory status. Callers overwrite the status per player.
        /// </summary>
        public GameOverData GetGameOverData()
        {
            return GameOverData.Create(GameOverData.Status.Victory, _localGame.GetId(), Mode, GetPlayersDamagePercent(), _loosedPlayersIds);
        }

        /// <summary>
        /// Reuses the cached data, so the returned object is shared and later calls change it.
        /// </summary>
        public GameOverData GetGameOverData(Player player)
        {
            if (_gameOverData == null)
            {
                _gameOverData = GetGameOverData();
            }

            _gameOverData.SetStatus(GetPlayerStatus(player));
            _gameOverData.SetBotKillerId(player);

            return _gameOverData;
        }

        /// <summary>
        /// Victory requires both the winning group and being alive. Before StopNetworkGame runs,
        /// the winner is the enum's default value.
        /// </summary>
        public GameOverData.Status GetPlayerStatus(Player player)
        {
            bool isWinner = player.Group == _winnerGroup && player.Alive;
            return isWinner ? GameOverData.Status.Victory : GameOverData.Status.Defeat;
        }

        /// <summary>
        /// Builds new data on every call, apart from the cached GameOverData.
        /// </summary>
        public GameOverData GetLeaveGameOverData(Player player)
        {
            Debug.Log("Create leave game over data for player " + player.Id);
            return GameOverData.Create(GameOverData.Status.Victory, _localGame.GetId(), Mode, GetPlayersDamagePercent(), _loosedPlayersIds).SetBotKillerId(player);
        }

        /// <summary>
        /// Iterates a copy because Remove changes _players. False keeps Remove from stopping the
        /// game again.
        /// </summary>
        private void RemoveBots()
        {
            foreach (var bot in _players.ToList())
            {
                if (bot is Bot)
                {
                    Remove(bot, false);
                }
            }
        }

        /// <summary>
        /// Reports the result of the first real player. It refreshes league data for base defence,
        /// sends the finish command unless this is a base-defence test or sendFinishFight is false,
        /// sends GameOver, and publishes rewards on victory.
        /// </summary>
        private void StopLocalGame(Groups? winnerGroup = null, bool sendFinishFight = true)
        {
            var player = _players.Find(item => item.Type == Player.PlayerType.Player);

            if (player == null || _localGame == null)
            {
                return;
            }

            // Without a winner the result follows whether the player is alive; with one, only Blue
            // counts as victory.
            bool isVictory = winnerGroup == null ? player.Alive : winnerGroup.Value == Groups.Blue;

            if (!_localGame.IsBaseDefenceTest())
            {
                if (_localGame.GetPveType() == LocalGameType.BaseDefence)
                {
                    NewLeagueScreen.UpdateStartLeague();
                }

                if (sendFinishFight)
                {
                    SendLocalFinishFight(player, isVictory);
                }
            }

            var status = isVictory ? GameOverData.Status.Victory : GameOverData.Status.Defeat;
            // Single mode omits the per-player damage list.
            var gameOverData = Mode == GameMode.Single ? GameOverData.Create(status, _localGame.GetId()) : GameOverData.Create(status, _localGame.GetId(), GetPlayersDamagePercent());
            gameOverData = gameOverData.SetBotKillerId(player);

            player.Send(MsgType.GameOver, gameOverData);

            if (isVictory)
            {
                CommandsStreams.Main.OnNext("ScreenManager.EventSetLocalRewards", _localGame, GetPlayerStatistics(player.Id));
            }
        }

        /// <summary>
        /// Builds the finish command, publishes its results for FPS statistics, caches it, and
        /// sends it through the auth server bus. Success removes the cached group; an error logs
        /// and publishes Connector.exit.
        /// </summary>
        public void SendLocalFinishFight(Player player, bool isWin, bool gamePaused = false)
        {
            var finishFightCommand = CreateFightFinishCommand(player, isWin, gamePaused);

            CommandsStreams.Main.OnNext("BattleFpsStat.EventFillFpsStatData", finishFightCommand.Results);

            // Cached before sending. Only the success handler removes it.
            LocalCommandCache.Cache(finishFightCommand);

            finishFightCommand.OnSuccess = responseData =>
            {
                OnMissionCompleteSuccess(responseData, _localGame, isWin ? 3 : 0);
                LocalCommandCache.RemoveCachedCommandGroup(finishFightCommand.CommandEvent);
            };
            finishFightCommand.OnError = errorMessage =>
            {
                Debug.LogError(errorMessage);
                CommandsStreams.Main.OnNext("Connector.exit");
            };

            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", finishFightCommand);
        }

        /// <summary>
        /// Collects the fight's finish information for one player. Companion damage and ally kills
        /// are folded into the statistics object from Clone, and the enemy health left alive is
        /// added, which is always 0 in PVP.
        /// </summary>
        public FinishFightCommand CreateFightFinishCommand(Player player, bool isWin, bool gamePaused = false)
        {
            player.ApplyUsageTimeDiffToCurrentWeapon();
            var authServer = AuthServer.Get();
            var userInfo = authServer.UserInfo.CurrentValue;

            var fightFinishInfo = new FinishFightInformation
            {
                Duration = Duration,
                Result = isWin,
                Alive = player.Alive,
                TotalDamage = PveStatisticsHelper.GetTotalDamage(this),
                PlayerStatistics = GetPlayerStatistics(player.Id).Clone(),
                Companion = PveStatisticsHelper.GetPveCompanion(this, player.Id),
                ShouldSwitchWeapon = !(player.Weapon.Id == _localGame.GetFraction().GetLastWeapons(userInfo)[0].Id),
                TotalWavesCount = WavesManager.Waves.Count,
                FightIndex = _localGame.GetNextFightIndex(userInfo) + 1,
                PlayerSurrendered = player.Surrendered,
                PlayerDisconnected = player.PlayerInfo.Disconnected,
                GamePaused = gamePaused,
            };

            // Companion kills start from 0 here and then take the ally's kill count, if an ally
            // exists.
            fightFinishInfo.PlayerStatistics.TotalCompanionDamage = PveStatisticsHelper.GetPveCompanionDamage(this, player.Id);
            fightFinishInfo.PlayerStatistics.CompanionsKillsCount = 0;

            // Only the first Ally-type player is counted.
            Player ally = _players.Find(playerItem => playerItem.Type == Player.PlayerType.Ally);

            if (ally != null)
            {
                PlayerStatistics statistics = GetPlayerStatistics(ally.Id);

                fightFinishInfo.PlayerStatistics.CompanionsKillsCount += statistics.KillsCount;

                // In Single mode the ally's killed bots and its damage, stored under the ally's
                // item id, are added to the player's totals.
                if (Mode == GameMode.Single)
                {
                    foreach (KeyValuePair<int, int> pair in statistics.KilledBots)
                    {
                        fightFinishInfo.PlayerStatistics.KilledBots.AddValue(pair.Key, pair.Value);
                    }

                    var bot = ally as Bot;
                    if (bot != null && bot.Description.ItemId != -1)
                    {
                        fightFinishInfo.PlayerStatistics.ItemsDamage.Add(bot.Description.ItemId, statistics.TotalDamage);
                    }
                }
            }

            // Computed in every mode but used only outside PVP.
            int enemyAliveHpBots = CalculateAliveBotsHp();
            fightFinishInfo.TotalEnemyHpRest = Mode == GameMode.PVP ? 0 : enemyAliveHpBots;

            var finishCommand = new FinishFightCommand(_localGame, fightFinishInfo, Mode);

            return finishCommand;
        }

        /// <summary>
        /// Sums the health of alive enemy bots whose storage id appears among the bots of any wave.
        /// </summary>
        private int CalculateAliveBotsHp()
        {
            var bots = _players.Where(p => p.IsBot && p.Type == Player.PlayerType.Enemy).Select(b => b as Bot);
            var aliveBot = bots.Where(p => p.Alive);
            // Gathers every bot id listed in every wave description.
            var botsFromWavesIds = WavesManager.Waves.SelectMany(wave => wave.Bots).Select(data => data.Id).ToList();
            var finrishedWayBots = aliveBot.Where(bot => botsFromWavesIds.Contains(bot.Description.StorageBot.Id));
            int totalAliveHpBots = finrishedWayBots.Sum(b=>b.Health);
            return totalAliveHpBots;
        }

        private static IEnumerator OnMissionCompleteSuccess(Dictionary<string, object> data, ILocalGame mission, int stars)
        {
            yield return null;
        }

        public bool IsRun { get; private set; }

        public List<MapPoint> Points { get { return _world.MapPoints; } }

        public MapPoint GetPoint(int id)
        {
            return _world.MapPoints.Find(point => point.Id == id);
        }

        public List<MapPoint> GetFreePoints()
        {
            return _world.MapPoints.FindAll(point => point.HasFreeSlot());
        }

        /// <summary>
        /// Per-frame logic. The close countdown runs whenever the game is closed. While the fight
        /// runs it updates waves, scores and players, removes dead real players, then updates the
        /// AI, spawners, the PVP timer and the finish check. Before start only the connect
        /// controller updates. The scheduler runs in both states.
        /// </summary>
        public void UpdateLogic()
        {
            // Runs even after IsRun is false, because Stop clears IsRun.
            if (IsClose && CloseTimeout > 0)
            {
                CloseTimeout -= GameTime.DeltaTime;
            }

            if (IsRun)
            {
                if (_wavesManager != null)
                {
                    _wavesManager.UpdateLogic();
                }

                if (_pvpScoreController != null)
                {
                    _pvpScoreController.UpdateLogic();
                }

                // This count gates bot updates and AI for the rest of the frame.
                int aliveRealPlayersCount = 0;
                foreach (var somePlayer in _players)
                {
                    if (somePlayer.Alive && somePlayer.Type == Player.PlayerType.Player)
                    {
                        aliveRealPlayersCount++;
                    }
                }

                // Iterates a copy, because player updates may remove players.
                foreach (var somePlayer in GetTempAllPlayers())
                {
                    if (somePlayer.CurrentUnit == null)
                    {
                        continue;
                    }

                    // Real players always update; bots and allies update only while a real player
                    // is alive.
                    if (aliveRealPlayersCount > 0 || somePlayer.Type == Player.PlayerType.Player)
                    {
                        somePlayer.UpdateLogic();
                    }
                }

                Duration += GameTime.DeltaTime;

                // In COOP and PVP, a real player who is dead, cannot buy resurrection and whose
                // reconnect timeout has run out is removed. Removing the last one stops the game.
                foreach (var player in GetTempAllPlayers())
                {
                    var modeCondition = Mode == GameMode.COOP || Mode == GameMode.PVP;
                    var isRealPlayer = player.Type == Player.PlayerType.Player;
                    var deadCondition = !player.Alive && !player.CanBuyResurrection;

                    if (modeCondition && !IsClose && isRealPlayer && deadCondition && player.ReconnectTimeout <= 0)
                    {
                        Remove(player);
                    }
                }

                // The AI pauses while no real player is alive.
                if (_aiSystem != null && aliveRealPlayersCount > 0)
                {
                    _aiSystem.UpdateLogic();
                }

                _collectedObjectSpawners.ForEach(spawner => spawner.Update());

                UpdateTimer();
                CheckPvpGameFinish();
            }
            else
            {
                _connectController.Update();
            }

            // Keeps running after Stop, so the scheduled RemoveBots still fires.
            _scheduler.Update();
        }


        /// <summary>
        /// Returns the shared _tempList, so a second call replaces the copy held by an earlier
        /// caller.
        /// </summary>
        private List<Player> GetTempAllPlayers()
        {
            _tempList.Clear();
            _tempList.AddRange(_players);
            return _tempList;
        }

        /// <summary>
        /// Only PVP sends the timer, and only on ticks where Update returns true.
        /// </summary>
        private void UpdateTimer()
        {
            if (Mode == GameMode.PVP && _timer.Update(GameTime.DeltaTime))
            {
                _timer.Send(this);
            }
        }

        /// <summary>
        /// Broadcasts a score update only when the controller reports a change since the last one.
        /// </summary>
        public void LateUpdate()
        {
            _scheduler.LateUpdate();

            if (Mode == GameMode.PVP && _pvpScoreController != null)
            {
                if (_pvpScoreController.HasUpdate())
                {
                    this.Broadcast(PvpScoreUpdateData.MsgType, _pvpScoreController.GetScoreUpdate());
                }
            }
        }

        /// <summary>
        /// Runs each frame in PVP. When time is up, overtime is added while the timer allows it;
        /// otherwise Blue wins.
        /// </summary>
        private void CheckPvpGameFinish()
        {
            if (Mode != GameMode.PVP)
            {
                return;
            }

            bool isTimeOut = _timer.IsOver();
            if (isTimeOut)
            {
                // Each time overtime is granted the fight continues, and the check repeats on a
                // later frame.
                bool canAdditional = _timer.CanAddAdditionalTime();
                if (canAdditional)
                {
                    _timer.AddAdditionalTime();
                }
                else
                {
                    Stop(Groups.Blue);
                }
            }
        }


        /// <summary>
        /// Ends a PVE fight once a single group remains. It waits while a cutscene plays, while
        /// Blue has bots still queued, or while someone can buy resurrection. For example, if all
        /// Red bots are dead and Blue players live with no queued bots, Blue wins; if nobody is
        /// left, Red wins.
        /// </summary>
        public void CheckPveGameFinish()
        {
            if (IsPlayingCutScene)
            {
                return;
            }
            var aliveEntities = GetAlivePlayers();
            // Duplicate groups collapse in the set, so the count is the number of distinct groups
            // still in play.
            var groups = new HashSet<Groups>(aliveEntities.ConvertAll(player => player.Group));

            // Two or more groups still alive means the fight goes on.
            if (groups.Count >= 2)
            {
                return;
            }

            // A Blue-only field with bots still queued means more enemies are coming.
            if (groups.Contains(Groups.Blue) && _aiSystem.IsThereAnyBotsInQueues())
            {
                return;
            }

            // The fight waits while any remaining player can still buy resurrection.
            if (aliveEntities.Any(player => player.CanBuyResurrection))
            {
                return;
            }

            // An empty set means every counted entity is gone, and that counts as a Red win.
            var winner = groups.Count == 0 ? Groups.Red : groups.First();

            Stop(winner);
        }

        /// <summary>
        /// Counts players that are alive or can still come back. Blue helpers are left out
        /// (non-player Blue entries in autotests, Blue bots otherwise), and so are bots flagged
        /// NotBlockFightFinish.
        /// </summary>
        private List<Player> GetAlivePlayers()
        {
            var entities = Players.FindAll(IsAlive);

            // Autotest games drop every Blue non-player entry; normal games drop only Blue bots.
            entities.RemoveAll(Info.IsAutotestGame ? (Predicate<Player>) IsNotAllyPlayer : IsAllyBot);
            entities.RemoveAll(IsNotBlockFightFinishEnemy);

            return entities;
        }

        /// <summary>
        /// A dead player still counts while resurrection can be bought or will happen after death.
        /// </summary>
        public static bool IsAlive(Player player)
        {
            return player.Alive || player.CanBuyResurrection || player.WillResurrectAfterDeath;
        }

        private static bool IsNotAllyPlayer(Player player)
        {
            return player.Group == Groups.Blue && player.Type != Player.PlayerType.Player;
        }

        private static bool IsAllyBot(Player player)
        {
            return player.Group == Groups.Blue && player is Bot;
        }

        private static bool IsNotBlockFightFinishEnemy(Player player)
        {
            var bot = player as Bot;

            return bot != null && bot.Description.StorageBot.NotBlockFightFinish;
        }

        /// <summary>
        /// True when no bots are queued, no enemy bot blocks the finish, and at least one real
        /// player is alive.
        /// </summary>
        public bool IsLastEnemy()
        {
            return !AreThereAnyBots() && Players.Exists(item => item.Type == Player.PlayerType.Player && item.Alive);
        }

        private bool AreThereAnyBots()
        {
            return _aiSystem.IsThereAnyBotsInQueues() || Players.Exists(IsBlockingEnemy);
        }

        /// <summary>
        /// Red bots that are alive or will resurrect block the finish unless their storage entry
        /// sets NotBlockFightFinish.
        /// </summary>
        private bool IsBlockingEnemy(Player player)
        {
            var bot = player as Bot;

            return bot != null && bot.Group == Groups.Red && (player.Alive || player.WillResurrectAfterDeath) && !bot.Description.StorageBot.NotBlockFightFinish;
        }

        /// <summary>
        /// Starts only from ReadyWaiting and only when every player is ready. On a client running
        /// the first mission, Start waits for the intro movie; otherwise it runs at once.
        /// </summary>
        public void StartWithDelay()
        {
            if (_connectController.State != ConnectState.ReadyWaiting)
            {
                return;
            }

            foreach (Player player in _players)
            {
                if (!player.IsReady)
                {
                    return;
                }
            }

            IsReady = true;

            Debug.Log(Utils.GetLogWithTime( Utils.F("Start game with delay fightId {0}", Info.FightId) ));

            _connectController.SetState(ConnectState.Play);

            // Only a client running the first mission plays the intro.
            if (!NetworkServer.active && _localGame.GetId() == FirstMission.Get().Id)
            {
                Singleton<ProxySceneLoader>.Instance.SceneLoadedTime = Time.realtimeSinceStartup;
                _introMovieController = new IntroMovieController();
                _introMovieController.WhenIntroFinished().Then(Start);
            }
            else
            {
                Start();
            }
        }

        /// <summary>
        /// Runs once, and never after Stop. It marks the real start time, starts the AI, tells each
        /// player the fight index, sends real players their initial aim rotation outside autotests,
        /// initializes destructibles, and for PVP sends the timer.
        /// </summary>
        private void Start()
        {
            // Guards against a second call and against starting a game that is already closed.
            if (IsRun || IsClose) return;

            _connectController.SetState(ConnectState.Play);
            IsRun = true;

            // Reports measure duration from this point.
            _realStartTime = GameTime.Time;

            if (_aiSystem != null)
            {
                _aiSystem.Start();
            }

            foreach (var player in _players)
            {
                player.SendStartGame(MissionFightIndex);

                // Uses the rotation of the player's current slot, so each real player must already
                // hold a slot from SendWorldSecondStage.
                if (player.Type == Player.PlayerType.Player && !Info.IsAutotestGame)
                {
                    Quaternion rotation = player.CurrentSlot.Transform.rotation;
                    player.Send(SendTargetRayData.MsgType, SendTargetRayData.Create(true, rotation));
                }
            }

            _world.Destructibles.ForEach(destructible => destructible.Initialize(this, null));

            if (Mode == GameMode.PVP)
            {
                _timer.Send(this);
            }
        }

        /// <summary>
        /// First loading stage. It moves to LoadingAssets and broadcasts the asset bundles to load.
        /// AssetBundlesLoaded moves on once every player has them.
        /// </summary>
        public void SendWorld()
        {
            _connectController.SetState(ConnectState.LoadingAssets, 80);

            AssetBundlesData assetBundlesData = GetAssetBundlesData(true);
            this.Broadcast(MsgType.AssetBundles, assetBundlesData);
        }

        /// <summary>
        /// Second loading stage. It spawns each root for all players, then creates a unit for every
        /// Blue non-Enemy player on a generated map point placed by PlayerMovementManager, and
        /// finally creates the psi sphere controller.
        /// </summary>
        public void SendWorldSecondStage()
        {
            _connectController.SetState(ConnectState.ReadyWaiting, 20);

            foreach (var root in _roots)
            {
                var spawnObject = root.GetComponent<SpawnObject>();
                if (spawnObject)
                {
                    OnSpawnObjectMulty(Layer, spawnObject, Players);
                }
                else
                {
                    Debug.LogError("Spawn root world failure. Component SpawnObject not found.");
                }
            }

            if (_staticRoot != null)
            {
                var spawnObject = _staticRoot.GetComponent<SpawnObject>();
                if (spawnObject)
                {
                    OnSpawnObjectMulty(Layer, spawnObject, Players);
                }
                else
                {
                    Debug.LogError("Spawn _staticRoot world failure. Component SpawnObject not found.");
                }
            }

            // Only Blue players get units here. Blue players of type Enemy are skipped.
            List<Player> bluePlayers = _players.FindAll(player => player.Group == Groups.Blue);

            // Generated map point ids start at 2048 and go up by one per unit.
            var id = 2048;

            PlayerMovementManager playerMovementManager = PlayerMovementManager.Get();
            for (int i = 0; i < bluePlayers.Count; i++)
            {
                Player player = bluePlayers[i];
                if (player.Type == Player.PlayerType.Enemy)
                {
                    continue;
                }

                // Without a spline the position parameter stays 0.
                float amount = 0;
                bool isAlly = player.IsAlly || player.Type == Player.PlayerType.Ally;

                GamePlay.Bezier.BezierSpline spline = playerMovementManager.GetSpline(isAlly);

                if (spline != null)
                {
                    float angle = playerMovementManager.GetAngleByPoint(spline.GetPoint(1.0f));
                    amount = playerMovementManager.AmountByAngle(angle);
                }

                Vector3 position = playerMovementManager.GetPositionByNormalizedValue(amount);
                Quaternion rotation = playerMovementManager.GetRotation();

                // Ally-type players get an ally point; all others get a normal point.
                MapPoint point = player.Type != Player.PlayerType.Ally ? MapPoint.CreatePoint(id++, position, rotation) : MapPoint.CreateAllyPoint(id++, position, rotation);

                // The callback sets the player's angle from the normalized amount, for example 0.5
                // with an AngleRange of 90 gives 45. It then moves the unit to the spline start
                // and, for non-bots, sends a movement reset.
                player.CreateUnit(point.TakeFreeSlot(), player.Name, true, () =>
                {
                    player.CurrentAngle = amount * playerMovementManager.AngleRange;

                    if (spline != null)
                    {
                        player.CurrentUnit.transform.position = spline.GetPoint(0);
                    }

                    if (!(player is Bot))
                    {
                        player.Send(ResetMoveData.MsgType, ResetMoveData.Create(0, player));
                    }
                });
            }

            // Created after units exist; RemoveGame disposes it.
            _psiSphereController = new PsiSphereController(this);
        }

        public AssetBundlesData GetAssetBundlesData(bool reserved = false)
        {
            return AssetBundlesData.Create(this, reserved);
        }

        /// <summary>
        /// Sends the shared accept data to each player with its own PlayerId, marks the game
        /// accepted, then calls RunOut on every real player.
        /// </summary>
        public void SendAcceptToClients()
        {
            Debug.Log("send accept to clients");

            AcceptData acceptData = GetAcceptData();

            // One object is reused, so PlayerId is overwritten before each send.
            foreach (Player player in _players)
            {
                acceptData.PlayerId = player.Id;
                player.Send(MsgType.Accept, acceptData);
            }

            Accepted = true;

            foreach (Player player in _players)
            {
                if (player.Type == Player.PlayerType.Player)
                {
                    player.RunOut();
                }
            }

            Debug.Log("accepts messages was sent");
        }

        /// <summary>
        /// Built from the players present on the first call and cached. Later calls return the same
        /// object even if players change.
        /// </summary>
        public AcceptData GetAcceptData()
        {
            if (_acceptData != null)
            {
                return _acceptData;
            }

            var playersData = _players.ConvertAll(AcceptData.Player.Create);
            AcceptData acceptData = AcceptData.Create(World.SceneName, _localGame.GetId(), playersData, Info.EnemyPlayerCountry, Info.EnemyPlayerName, Mode);

            return _acceptData = acceptData.Clone();
        }

        /// <summary>
        /// Applies the damage to every destructible with this id. The set is copied first so
        /// removals from the world's list during damage do not disturb the loop.
        /// </summary>
        public void ApplyDamageToDestructable(string ownerId, string targetId, int destructibleId, DestructablePart destructablePart, int damage, Vector3 position)
        {
            var destructables = _world.GetDestructables(destructibleId).ToArray();

            foreach (var destructable in destructables)
            {
                destructable.ApplyDamage(destructablePart, damage, ownerId, targetId, this, position);
            }
        }

        /// <summary>
        /// Has no layer filter, so each live game applies damage equal to current health to that
        /// part of its matching destructibles.
        /// </summary>
        private void OnDestroyDestructible(int destructibleId, int partIndex)
        {
            foreach (var destructable in _world.GetDestructables(destructibleId).ToArray())
            {
                destructable.ApplyDamage(partIndex, destructable.Health, string.Empty, string.Empty, this, destructable.transform.position);
            }
        }

        /// <summary>
        /// Called when a destructible is destroyed; after removal, lookups and Start's
        /// initialization no longer see it.
        /// </summary>
        public void DestructableDestroyed(Destructable destructable)
        {
            _world.Destructibles.Remove(destructable);
        }

        /// <summary>
        /// True for an empty player list.
        /// </summary>
        public bool IsAssetBundlesLoaded
        {
            get { return _players.TrueForAll(player => player.IsAssetBundlesLoaded); }
        }

        public bool Loaded
        {
            get
            {
                return IsAssetBundlesLoaded && _players.TrueForAll(player => player.Loaded);
            }
        }

        /// <summary>
        /// Moves to the second stage only from LoadingAssets. Because that stage changes the state,
        /// later calls do nothing.
        /// </summary>
        internal void AssetBundlesLoaded()
        {
            if (IsAssetBundlesLoaded && _connectController.State == ConnectState.LoadingAssets)
            {
                SendWorldSecondStage();
            }
        }

        /// <summary>
        /// Integer average of full health. For example, 100, 150 and 175 give 425 / 3 = 141; no
        /// players gives 0.
        /// </summary>
        public int GetAveragePlayersHealth()
        {
            int totalHealth = 0;

            foreach (var player in Players)
            {
                totalHealth += player.FullHealth;
            }

            if (Players.Count == 0)
            {
                return 0;
            }

            int averageHealth = totalHealth / Players.Count;

            return averageHealth;
        }

        /// <summary>
        /// Uses the first buff in SortedBuffs order that comes from a different player. It returns
        /// that buff's percent if the buff affects mechs or the receiver is not mechanical;
        /// otherwise it returns 0 without checking further buffs.
        /// </summary>
        public float GetGroupDamageBonus(Bot bonusReciever)
        {
            var groupBonus = _groupsDamageBonus[(int)bonusReciever.Group];

            foreach (var damageBonus in groupBonus.SortedBuffs)
            {
                if (damageBonus.BufferPlayerId == bonusReciever.Id)
                {
                    continue;
                }

                if (damageBonus.AffectMechs || !bonusReciever.IsMechanical)
                {
                    return damageBonus.DamageIncrementPercent;
                }
                else
                {
                    return 0.0f;
                }
            }

            return 0.0f;
        }

        /// <summary>
        /// Rebuilds the group's bonus from its alive bots and broadcasts the result to every
        /// player.
        /// </summary>
        public void UpdateDamageBonus(Groups group)
        {
            var groupDamageBonus = _groupsDamageBonus[(int) group];
            groupDamageBonus.Clear();

            foreach (var player in _players)
            {
                if (!player.Alive || player.Group != group)
                {
                    continue;
                }

                var bot = player as Bot;

                if (bot == null)
                {
                    continue;
                }

                groupDamageBonus.AddBonus(bot);
            }

            this.Broadcast(GroupDamageBonusData.MsgType, GroupDamageBonusData.Create(group, groupDamageBonus));
        }

        /// <summary>
        /// The first real player who is not an ally.
        /// </summary>
        public Player GetCoopInitiator()
        {
            return Players.Find(player => player.Type == Player.PlayerType.Player && !player.IsAlly);
        }

        public Player GetPlayerById(string id)
        {
            return Players.Find(player => player.Id == id);
        }

        /// <summary>
        /// A net id already present keeps its first unit.
        /// </summary>
        public void AddUnit(uint dataNetId, Unit unit)
        {
            if (!_units.ContainsKey(dataNetId))
            {
                _units.Add(dataNetId, unit);
            }
        }

        public void RemoveUnit(uint dataNetId)
        {
            if (_units.ContainsKey(dataNetId))
            {
                _units.Remove(dataNetId);
            }
        }
    }
}
