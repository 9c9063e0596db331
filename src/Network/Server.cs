/*
 * Runs both ends of fight networking on a UNet NetworkManager. As a dedicated server it hosts many
 * fights at once; as a client it joins one remote fight or plays a mission locally. Fights arrive
 * as commands on CommandsStreams and become Game objects through AddGame, each on its own physics
 * layer. Update/UpdateLogic and LateUpdate tick them until they close and are removed. On the
 * server, a Connect message binds a NetworkConnection to a Player by fight id and auth key, and
 * later gameplay messages are routed to that Player. On the client, a dropped connection starts a
 * countdown in _reconnectTime while DNS is resolved and the client reconnects; the flags
 * _gameOverRecieved and _gameManuallyClosed decide whether a stopped client goes back to the base
 * scene.
 */
using static Assets.Prototype.Gameplay.WaveDescription;
using Assets.Scripts.ServerData;
using GamePlay;
using GamePlay.Audio;
using JetBrains.Annotations;
using MiniJSON;
using Network.AI;
using Network.Client;
using Network.Waves;
using Newtonsoft.Json;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.Responces;
using ServerSide.Time;
using ServerSide.UserInfoComponents;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using UI;
using UI.Screens.Common;
using UI.Screens.SplashScreen;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.PlayerConnection;
using UnityEngine.SceneManagement;
using Utils = Assets.Scripts.Common.Utils;
using Balance;

namespace Network
{
    /// <summary>
    /// Implements IUpdatable. Update drives the reconnect countdown and all game logic, and
    /// LateUpdate drives each game's late update and the state manager.
    /// </summary>
    public class Server : NetworkManager, IUpdatable
    {
        /// <summary>
        /// This is both the server's connection limit and the size of _removeList, so it also
        /// bounds how many games one UpdateLogic pass can mark for removal.
        /// </summary>
        public const int MAX_CONNECTION = 24;
        public const int DEAD_UNITS_LAYER = 2;
        /// <summary>
        /// CreateStatic puts shared level colliders on this layer, and GetLayerMask always adds its
        /// bit (128 = 1 &lt;&lt; 7) to a game's mask.
        /// </summary>
        public const int PHYSICS_STATIC_LAYER = 7;
        /// <summary>
        /// AddGame hands out one layer per game, from PHYSICS_START_LAYER up to PHYSICS_LAYER_COUNT
        /// - 1 (8 to 31). Start turns off collisions between any two different layers in that
        /// range, so games sharing one scene never touch each other's colliders.
        /// </summary>
        public const int PHYSICS_START_LAYER = 8;
        public const int PHYSICS_LAYER_COUNT = 32;

        /// <summary>
        /// Start uses this address when it connects as a client with -autorun. The GAME_SERVER_IP
        /// environment variable overrides the built-in fallback.
        /// </summary>
        public static readonly string SERVER_IP = Environment.GetEnvironmentVariable("GAME_SERVER_IP") ?? "203.0.113.27";
        public const int SERVER_DEFAULT_PORT = 7777;
        /// <summary>
        /// This is the default port that clients connect to (networkPort), and -client-port
        /// overrides it. The separate _port field (default 7777, set by -port) is the port given to
        /// the control channel.
        /// </summary>
        public const int SERVER_CLIENT_PORT = 17777;

        public const string LOADING_SCENE = "Loading";
        public const string BASE_LOGIC_SCENE = "Base";
        public const string BASE_CENTER_SCENE = "Base_Center";
        public const string BASE_LAB_SCENE = "Base_Lab";
        public const string BASE_HQ_SCENE = "Base_HQ";
        public const string BASE_WORKSHOP_SCENE = "Base_Workshop";
        public const string BASE_HANGAR_SCENE = "Base_Hangar";
        public const string BASE_POLYGON_SCENE = "Base_Polygon";
        public const string GAMEPLAY_SCENE = "CoreGameplay";
        public const string PROXY_LOADER_SCENE = "ProxyScene";

        /// <summary>
        /// These are command names published on CommandsStreams.Main. OnEnable subscribes a handler
        /// to each, so other code starts, stops or queries games by publishing them.
        /// </summary>
        public const string EVENT_STOP_GAME = "Server.stopGame";
        public const string EVENT_START_OFFLINE = "Server.startOffline";
        public const string EVENT_START_BASE_DEEFENCE_TEST = "Server.startBaseDefenceOffline";
        public const string EVENT_START_BALANCE_AUTOTEST = "Server.startBalanceBenchmark";
        public const string EVENT_DEBUG_START_OFFLINE = "Server.debugStartOffline";
        public const string EVENT_PAUSE_LOCAL_GAME = "Server.pauseLocalGame";
        public const string EVENT_GET_LOCAL_MISSION = "Server.getLocalMission";
        public const string EVENT_REGISTER_PREFABS = "Server.registerPrefabs";
        public const string EVENT_GET_STORAGE = "Server.getStorage";
        public const string EVENT_RECONNECT_FIGHT = "Connector.reconnectFight";

        public static string EVENT_START_COUNTDOWN = "Server.IntervalTimer.StartCountdown";
        public static string EVENT_TICK = "Server.IntervalTimer.Tick";
        public static string EVENT_END_COUNTDOWN = "Server.IntervalTimer.EndCountdown";
        public const string DEFAULT_STORAGE_URL = "http://storage.game.example/";

        /// <summary>
        /// Returns true for the base logic scene and every base sub-scene. The gameplay, loading
        /// and proxy scenes return false.
        /// </summary>
        public static bool IsBaseScene(string sceneName)
        {
            switch (sceneName)
            {
                case BASE_LOGIC_SCENE:
                case BASE_CENTER_SCENE:
                case BASE_LAB_SCENE:
                case BASE_HQ_SCENE:
                case BASE_WORKSHOP_SCENE:
                case BASE_HANGAR_SCENE:
                case BASE_POLYGON_SCENE:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// _localPlayer is the player of a locally played mission and has no connection. It is set
        /// from StartLocalGame until OnLocalGameClose, and while it is set OpenLocalGame refuses to
        /// start another mission.
        /// </summary>
        private Player _localPlayer;
        private Yarx.CompositeDisposable _subscriptions;
        private StateManager _stateManager;
        /// <summary>
        /// OnClientConnect runs this once a client connection is up and the gameplay scene is
        /// loaded: either a fresh join or, after a drop, a reconnect. OpenLocalGame clears it so
        /// that a local mission is not followed by a network join.
        /// </summary>
        private Action _onConnected;

        /// <summary>
        /// _port is the control channel port. _sizeId comes from -size-id or from InitLocalPvp; it
        /// is the size id of a local PvP game and is also reported to the control channel.
        /// </summary>
        private int _port = 7777;
        private int _sizeId;

        private ServerData.Storage _storage;
        /// <summary>
        /// CreateStorage builds the remote config URL from this base. -storage-url replaces it,
        /// with single quotes stripped.
        /// </summary>
        private string _storageDomain = DEFAULT_STORAGE_URL;
        private ServerSide.AuthServer _authServer;
        private ILocalGame _localGame;
        private SpawnManager _spawnManager;
        private ClientPool _clientPool;
        /// <summary>
        /// Static level objects keyed by prefab name. CreateStatic fills it, and it is cleared when
        /// a local mission closes.
        /// </summary>
        private Dictionary<string, GameObject> _staticLayers = new Dictionary<string, GameObject>();
        private IdController _idController;
        /// <summary>
        /// Holds the last state reported through Connector.updateClientState. InitiateConnection
        /// sets it to Connecting, and it travels with every connect or reconnect request.
        /// </summary>
        private ConnectState _clientState;
        private ServerSide.PredictedMissionBonus _predictedMissionBonus;

        /// <summary>
        /// _gameOverRecieved marks a normal fight end: it stops OnClientDisconnect from starting a
        /// reconnect and OnStopClient from reloading the base scene. _gameManuallyClosed, set when
        /// the player leaves a local mission, also blocks the base reload; OnFightAuthKey resets
        /// it.
        /// </summary>
        private bool _gameOverRecieved;
        private bool _gameManuallyClosed;
        [NotNull]
        private IControlChannel _controlChannel;
        private PvpStarter _pvpStarter;
        private ResourceManagment.IResourceManager _resourceManager;

        public Server()
        {
        }

        /// <summary>
        /// On the server, each authenticated connection maps to one Player. A player dropped with
        /// an error stays here under its dead connection, so a later Connect with the same user id
        /// can move it onto the new connection.
        /// </summary>
        Dictionary<NetworkConnection, Player> _players = new Dictionary<NetworkConnection, Player>();
        /// <summary>
        /// Holds connections waiting for their asset bundles before a reconnected player is moved
        /// onto them; OnAssetBundlesLoaded completes the move.
        /// </summary>
        Dictionary<NetworkConnection, Player> _reconnectedPlayers = new Dictionary<NetworkConnection, Player>();
        List<Game> _games = new List<Game>();
        /// <summary>
        /// Запущеные режимы в Evo2
        /// </summary>
        public List<Game> Games { get { return _games; } }
        [JsonIgnore]
        private string LogDateTime
        {
            // HandleException puts this timestamp in front of its message. It uses local time with
            // a two-digit year.
            get { return "[" + DateTime.Now.ToString("MM/dd/yy HH:mm:ss") + "] "; }
        }
        [UsedImplicitly]
        private void OnEnable()
        {
            // All subscriptions go into one CompositeDisposable, so OnDisable can drop them
            // together. The pool, spawn manager and PvP starter created below are disposed in
            // OnDisable; the id controller is disposed in OnDestroy.
            _subscriptions = new Yarx.CompositeDisposable(
                CommandsStreams.Network.Subscribe<short, BaseData>("Connector.sendMessage", OnSendMessage),
                CommandsStreams.Network.Subscribe<short, BaseData>("Connector.sendUnreliableMessage", OnSendMessage));
            _subscriptions.Add(CommandsStreams.Network.Subscribe("Connector.localGameClose", OnLocalGameClose));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<GameInfo, Action<string>>("GameNetworkFactory.startGame", OnStartGame));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<GameInfo>("GameNetworkFactory.finishGame", OnFinishGame));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Action<string>>("GameNetworkFactory.getStatus", OnGetStatus));
            _subscriptions.Add(CommandsStreams.Main.Subscribe("GameNetworkFactory.updateData", OnUpdateData));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<FightMatchingInfo>("Connector.fightAuthKey", OnFightAuthKey));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ILocalGame>(EVENT_START_OFFLINE, OnStartOffline));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ILocalGame>(EVENT_START_BASE_DEEFENCE_TEST, OnStartBaseDefenceTest));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Game>(EVENT_STOP_GAME, OnStopGame));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<BalanceAutotestStartSettings, Action<Game>>(EVENT_START_BALANCE_AUTOTEST, StartAutotestGame));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ILocalGame>(EVENT_DEBUG_START_OFFLINE, OnDebugStartOffline));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<FightFinishInfo>("AuthServer.FightFinish", OnAuthFightFinish));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<bool>(EVENT_PAUSE_LOCAL_GAME, OnPauseLocalGame));
            _subscriptions.Add(CommandsStreams.Main.Subscribe("CutScenePlayer.eventCutScenePlayStarted", OnCutSceneStarted));
            _subscriptions.Add(CommandsStreams.Main.Subscribe("TimelineCutScenePlayer.eventCutScenePlayStarted", OnCutSceneStarted));
            _subscriptions.Add(CommandsStreams.Main.Subscribe("CutScenePlayer.eventStartIntro", OnCutSceneFinished));
            _subscriptions.Add(CommandsStreams.Main.Subscribe("TimelineCutScenePlayer.eventStartIntro", OnCutSceneFinished));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Action<ILocalGame>>(EVENT_GET_LOCAL_MISSION, OnGetLocalMission));
            _subscriptions.Add(CommandsStreams.Main.Subscribe("AuthServer.FlushAuth", OnFlushAuth));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Action<Storage>>(EVENT_GET_STORAGE, OnGetStorage));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<GameOverData>("Connector.gameOver", OnGameOver));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<FightInfo>(EVENT_RECONNECT_FIGHT, OnReconnectFight));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ConnectState>("Connector.updateClientState", OnUpdateClientState));

            _spawnManager = new SpawnManager();
            _clientPool = new ClientPool();
            _idController = new IdController();

            _pvpStarter = new PvpStarter();
        }

        private void OnUpdateClientState(ConnectState state)
        {
            _clientState = state;
        }

        /// <summary>
        /// The game leaves the list before it is torn down, so UpdateLogic stops ticking it at once
        /// instead of waiting for its removal test.
        /// </summary>
        private void OnStopGame(Game game)
        {
            Games.Remove(game);
            game.RemoveGame();
        }

        private void OnGameOver(GameOverData gameOverData)
        {
            // Marks the fight as ended normally. The following disconnect then takes the plain
            // path in OnClientDisconnect, and OnStopClient does not reload the base scene.
            _gameOverRecieved = true;
            if (NetworkServer.active)
            {
                StopClient();
            }
        }

        /// <summary>
        /// The local mission being played, or null when none is.
        /// </summary>
        public static ILocalGame GetLocalGame()
        {
            // Asks through the command stream instead of holding a Server reference. The local
            // stays null unless the subscriber invokes the callback before OnNext returns, and
            // OnGetLocalMission skips the callback while no mission is set.
            ILocalGame localGame = null;
            CommandsStreams.Main.OnNext<Action<ILocalGame>>(EVENT_GET_LOCAL_MISSION, game => localGame = game);
            return localGame;
        }

        [UsedImplicitly]
        private void OnGetLocalMission(Action<ILocalGame> action)
        {
            if (_localGame == null)
            {
                return;
            }
            action(_localGame);
        }

        private void OnAuthFightFinish(FightFinishInfo data)
        {
            // The client is stopped only when no reconnect countdown is running. During a
            // countdown it keeps going, and if it expires, Update clears the flag again before it
            // stops the client.
            if (NetworkClient.active)
            {
                _gameOverRecieved = true;
                if (_reconnectTime <= 0)
                    StopClient();
            }
        }

        [UsedImplicitly]
        private void OnPauseLocalGame(bool isPaused)
        {
            if (_localPlayer != null && _localPlayer.CurrentGame != null)
                _localPlayer.CurrentGame.IsPaused = isPaused;
        }

        [UsedImplicitly]
        private void OnCutSceneStarted()
        {
            if (_localPlayer != null && _localPlayer.CurrentGame != null)
                _localPlayer.CurrentGame.IsPlayingCutScene = true;
        }

        [UsedImplicitly]
        private void OnCutSceneFinished()
        {
            if (_localPlayer != null && _localPlayer.CurrentGame != null)
                _localPlayer.CurrentGame.IsPlayingCutScene = false;
        }

        private void OnLocalGameOpen()
        {
            // Storage and the auth server are filled through a callback before StartLocalGame
            // runs, because StartLocalGame reads _authServer.UserInfo and _storage.
            CommandsStreams.Main.OnNext("AuthServerBehaviour.getStorageAndServer", (Action<Storage, AuthServer>)delegate (Storage storage, AuthServer authServer)
            {
                _storage = storage;
                _authServer = authServer;
            });
            StartLocalGame(_localGame);
        }

        private void StartAutotestGame(BalanceAutotestStartSettings startSettings, Action<Game> callback)
        {
            // Builds a game from prepared settings, like StartLocalGame does, but without creating
            // a local Player. With IsPlayerUndead, every human player gets the undead cheat right
            // after the game is created.
            var game = AddGame(startSettings.GameInfo, startSettings.LocalGame, startSettings.FightIndex);

            if (startSettings.IsPlayerUndead)
            {
                var players = game.Players.Where((somePlayer) => somePlayer.Type == Player.PlayerType.Player);
                foreach (var playerInfo in players)
                {
                    playerInfo.CheatsController.OnCheatCommand(0, CheatData.Create(CheatData.CheatCode.EnableUndeadMode));
                }
            }

            _gameOverRecieved = false;
            CommandsStreams.Main.OnNext("Connector.localGameOpen", startSettings.LocalGame, startSettings.IsCoopMode ? GameMode.COOP : GameMode.PVE);

            // Companions are added only outside coop mode.
            if (!startSettings.IsCoopMode)
            {
                InitCompanion(game, startSettings.CompanionInfo);
            }

            // The world's second stage is sent first, and then the game starts after a delay. The
            // callback receives the running game.
            game.SendWorldSecondStage();
            game.StartWithDelay();

            callback.SafeInvoke(game);
        }

        private void StartLocalGame(ILocalGame localGame)
        {
            var userInfo = _authServer.UserInfo.CurrentValue;
            var fightIndex = localGame.GetNextFightIndex(userInfo);
            var coopBot = localGame.CoopBot;
            // The mode starts as COOP if the mission carries a coop bot, and PVE otherwise; a
            // PvpFight mission then overrides it to PVP. A coop bot, when present, is appended
            // after the local player.
            var mode = coopBot != null ? GameMode.COOP : GameMode.PVE;
            var players = GetPlayersInfoForPve(localGame, userInfo);

            if (coopBot != null)
                players.Add(coopBot);

            if (localGame.GetPveType() == LocalGameType.PvpFight)
            {
                mode = GameMode.PVP;
                InitLocalPvp(localGame, userInfo, players);
            }

            // PvP takes the size id found by InitLocalPvp, or the -size-id value when no size
            // matched; PVE and coop use the mission id. For example, a terror mission with id 12
            // gives a sizeId of 12.
            var sizeId = mode == GameMode.PVP ? _sizeId : localGame.GetId();
            var info = new GameInfo(Connector.LocalFightId, players, mode, sizeId, false, GetEnemyPlayerCountry(localGame, userInfo))
            {
                BotHpMultiplier = localGame.GetBotHpMultiplier(userInfo.Level.CurrentValue, userInfo.Rating.CurrentValue),
                BotDamageMultiplier = localGame.GetBotDamageMultiplier(userInfo.Level.CurrentValue, userInfo.Rating.CurrentValue),
                EnemyPlayerName = GetEnemyPlayerName(localGame, userInfo)
            };
            var game = AddGame(info, localGame, fightIndex);
            // GetPlayersInfoForPve put the local user first, and bots were only appended after it,
            // so the first entry is taken as the local player.
            var localPlayerInfo = info.Players.First();

            // The local Player is created with a null connection. OnPauseLocalGame and the
            // cut-scene handlers reach the current game through it.
            _localPlayer = new Player(null, localPlayerInfo, game, Player.PlayerType.Player);
            _localPlayer.RegisterHandlers();

            var companion = userInfo.GetEquippedCompanion();
            // The coop bot is consumed here: it is recorded as the user's coop ally with this
            // mission as the terror id, and then cleared from the mission so that the next start
            // does not add it again. A companion is used only in plain PVE when there is no coop
            // bot.
            if (coopBot != null)
            {
                userInfo.CoopInformation.Ally.Update(coopBot.Name, coopBot.AvatarId, coopBot.Country);
                userInfo.CoopInformation.TerrorId = localGame.GetId();
                localGame.SetCoopBot(null);
            }
            else if (companion != null && mode == GameMode.PVE)
            {
                InitCompanion(game, companion);
            }

            // Reset before opening, so a game over left from an earlier fight does not affect this
            // fight's disconnect handling.
            _gameOverRecieved = false;
            CommandsStreams.Main.OnNext("Connector.localGameOpen", localGame, mode);
            game.SendWorld();
        }

        private string GetEnemyPlayerCountry(ILocalGame localGame, UserInfo userInfo)
        {
            // Only base fights have a named enemy. When the user's enemy bases hold no entry for
            // this point, the user's own country is returned; GetEnemyPlayerName falls back to the
            // user's own name the same way.
            var userBase = localGame as BaseFight;
            if (userBase == null)
                return string.Empty;

            EnemyBaseInfo enemyBase;
            userInfo.EnemyBases.UserPointByGlobePointId.TryGetValue(userBase.PointId, out enemyBase);
            return enemyBase == null ? userInfo.Country.CurrentValue : enemyBase.Country;
        }

        private string GetEnemyPlayerName(ILocalGame localGame, UserInfo userInfo)
        {
            var userBase = localGame as BaseFight;
            if (userBase == null)
                return string.Empty;

            EnemyBaseInfo enemyBase;
            userInfo.EnemyBases.UserPointByGlobePointId.TryGetValue(userBase.PointId, out enemyBase);
            return enemyBase == null ? userInfo.Name.CurrentValue : enemyBase.Name;
        }

        private void InitLocalPvp(ILocalGame localGame, UserInfo userInfo, List<PlayerInfo> players)
        {
            // Takes the first PvP size whose rank list contains this mission, stores its key in
            // _sizeId and stops. The bot must match the size's first weapon recommendation as
            // primary and its last as secondary; two player entries are built from that bot. With
            // no matching bot nothing is added but _sizeId is still set; with no matching size,
            // _sizeId keeps its earlier value.
            foreach (var item in _storage.PvpSizes)
            {
                var hasTerror = item.Value.TerrorsByRanks.Exists(i => i.Terror.Id == localGame.GetId());
                if (hasTerror)
                {
                    _sizeId = item.Key;
                    var pvpSizeDef = item.Value;
                    var primaryWeaponType = pvpSizeDef.WeaponRecomendation.First().WeaponKind.ToString();
                    var secondaryWeaponType = pvpSizeDef.WeaponRecomendation.Last().WeaponKind.ToString();

                    var localBot = _storage.Bots.Values.ToList().Find((bot) => bot.UseInPvp && bot.Logic != null && bot.Logic.WeaponType == primaryWeaponType && bot.Logic.SecondaryWeaponType == secondaryWeaponType);
                    if (localBot != null)
                    {
                        players.Add(PlayerInfo.CreateLocalPlayer(localGame, userInfo, localBot.Id.ToString()));
                        players.Add(PlayerInfo.CreateLocalPlayer(localGame, userInfo, localBot.Id.ToString()));
                    }

                    return;
                }
            }
        }

        private void InitCompanion(Game game, global::ServerSide.UserInfoComponents.CompanionInfo companionInfo)
        {
            // Turns the equipped companion into an ally bot whose health and damage multiplier
            // come from the companion's own values. The weapon damage type is set only when
            // AddAlly returned a bot.
            var itemDef = companionInfo.ItemCompanion;
            var botDef = itemDef.Bot;
            var botData = new BotData(botDef.Id, companionInfo.Id);
            botData.Info = botDef.CreateBotInfo();
            botData.Type = Network.Client.Player.PlayerType.Ally;
            botData.Name = companionInfo.Item.Title;
            botData.Info.Health = companionInfo.GetHealth();
            botData.Info.DamageMultiplier = companionInfo.GetDamageMult();

            Network.AI.Bot ally = game.AddAlly(companionInfo.Item.Title, botData);
            if (ally != null)
            {
                ally.Weapon.DamageType = itemDef.DamageType;
            }
        }

        private static List<PlayerInfo> GetPlayersInfoForPve(ILocalGame localGame, UserInfo userInfo)
        {
            return new List<PlayerInfo>()
            {
                PlayerInfo.CreateLocalPlayer(localGame, userInfo)
            };
        }

        void OnApplicationQuit()
        {
            // On quit, the finish of every open game is sent directly. On pause (below), the same
            // finish is only built and cached in LocalCommandCache.
            if (_localPlayer != null)
            {
                // нужно потому что в модели залочившись можно обмануть сервер не закончив однопользовательскую игру
                Games.ForEach(game =>
                {
                    if (!game.IsClose)
                        game.SendLocalFinishFight(_localPlayer, false, true);
                });
            }
        }

        void OnApplicationPause(bool pauseStatus)
        {
            // Acts only when the game goes into pause (pauseStatus true); resuming does nothing
            // here.
            if (_localPlayer != null && pauseStatus)
            {
                // нужно потому что в модели залочившись можно обмануть сервер не закончив однопользовательскую игру
                Games.ForEach(game =>
                {
                    if (!game.IsClose)
                    {
                        var fightFinishCommand = game.CreateFightFinishCommand(_localPlayer, false, true);
                        LocalCommandCache.Cache(fightFinishCommand);
                    }
                });
            }
        }

        private void OnLocalGameClose()
        {
            // Set first so that OnStopClient neither loads the base scene nor shows a disconnect
            // popup for a game the player left.
            _gameManuallyClosed = true;

            if (_localPlayer != null)
            {
                Games.ForEach(game => game.Remove(_localPlayer, true));
                _localPlayer.Dispose();
                _localPlayer = null;
                _localGame = null;
                // Clearing the cache makes CreateStatic instantiate fresh static objects for the
                // next mission.
                _staticLayers.Clear();
            }
        }

        private void OnStartGame(GameInfo info, Action<string> callback)
        {
            // Picks the mission and the bot multipliers from storage by mode and size id. The
            // result is null for modes other than PvP and coop.
            ILocalGame terror = GetTerror(info);

            // The fight index is passed minus one; for example, a FightIndex of 3 becomes 2 in the
            // game.
            var game = AddGame(info, terror, info.FightIndex - 1);
            if (game != null)
            {
                try
                {
                    // Builds the reply for the caller: the event fight_start plus fight id, index,
                    // size id, per-user data, and a fight type of pvp or terror (terror for every
                    // non-PvP mode). int.Parse throws on a non-numeric BotId; the catch then
                    // reports the error for this fight id instead of calling back.
                    var users = new Dictionary<string, object>() { { "event", "fight_start" } };
                    var members = new List<object>();
                    foreach (var player in info.Players)
                    {
                        var member = new Dictionary<string, object>
                        {
                            { "id", player.UserId },
                            { "authKey", player.AuthKey },
                            { "name", player.Name },
                            { "country", player.Country },
                            { "avatar", player.AvatarId },
                            { "level", player.Level },
                            { "team", (int)player.Group },
                            {"rating", player.Rating }
                        };
                        if (!string.IsNullOrEmpty(player.BotId))
                        {
                            member.Add("botId", int.Parse(player.BotId));
                        }

                        members.Add(member);
                    }

                    users.Add("data", new Dictionary<string, object>
                    {
                        { "fightId", info.FightId },
                        { "fightIndex", info.FightIndex },
                        { "sizeId", info.SizeId },
                        { "users", members },
                        { "fightType", info.Mode == GameMode.PVP ? "pvp" : "terror" }
                    });

                    string jsonString = Json.Serialize(users);
                    callback(jsonString);
                }
                catch (Exception e)
                {
                    ProxyControlChannel.SendError(e.Message, info.FightId);
                    Debug.LogError(e.Message + "\n" + e.StackTrace);
                }
            }
            else
            {
                ProxyControlChannel.SendError("Can't create a new game", info.FightId);
            }
        }

        private ILocalGame GetTerror(GameInfo info)
        {
            ILocalGame terror = null;
            if (info.Mode == GameMode.PVP && _storage.PvpSizes.ContainsKey(info.SizeId))
            {
                // The rating comes from the human player (no bot id) whose user id matches the
                // fight's user id, or 0 if there is none. It selects both the PvP mission and the
                // bot multipliers. The multipliers are written into info, so the GameInfo passed
                // in is changed. Unknown size ids return null and leave it untouched.
                var player = info.Players.Find(i => string.IsNullOrEmpty(i.BotId) && i.UserId == info.UserId);
                var rating = player != null ? player.Rating : 0;
                var pvpSize = _storage.PvpSizes[info.SizeId];

                terror = pvpSize.GetPvpFight(rating);
                info.BotHpMultiplier = pvpSize.GetBotHpMultiplier(rating);
                info.BotDamageMultiplier = pvpSize.GetBotDamageMultiplier(rating);
            }
            else if (info.Mode == GameMode.COOP && _storage.Terrors.ContainsKey(info.SizeId))
            {
                terror = _storage.Terrors[info.SizeId];
                var player = info.GetCoopInitiator();
                info.BotHpMultiplier = terror.GetBotHpMultiplier(player.Level, player.Rating);
                info.BotDamageMultiplier = terror.GetBotDamageMultiplier(player.Level, player.Rating);
            }
            return terror;
        }

        private void OnFinishGame(GameInfo info)
        {
            // Every game with this fight id is torn down but stays in Games. UpdateLogic drops it
            // later, once its removal test passes.
            Games.FindAll(game => game.Info.FightId == info.FightId).ForEach(game => game.RemoveGame());
        }

        private void OnGetStatus(Action<string> callback)
        {
            // Writes one line per game; for example, fight 42 with 2 of 4 places taken gives "42
            // 2/4 IsRun: True IsClose: False".
            var sb = new StringBuilder().AppendLine("Status:");
            Games.ForEach((game) => sb.Append(game.Info.FightId).Append(" ")
                                         .Append(game.Capacity).Append("/")
                                         .Append(game.MaxCapacity)
                                         .Append(" IsRun: ").Append(game.IsRun)
                                         .Append(" IsClose: ").Append(game.IsClose)
                                         .AppendLine());
            callback(sb.ToString());
        }

        private void OnUpdateData()
        {
            // Rebuilds storage from the remote config, and later GetStorage calls return the new
            // instance.
            _storage = CreateStorage();
        }

        private void OnFightAuthKey(FightMatchingInfo data)
        {
            Debug.Log("OnFightAuthKey " + NetworkClient.active);
            // Any running client is stopped before the address and port switch to the fight's
            // host. PvP connects only when _pvpStarter calls back; other modes connect at once.
            if (NetworkClient.active)
            {
                StopClient();
            }
            networkAddress = data.Host;
            networkPort = data.Port;
            _gameManuallyClosed = false;

            if (data.Mode == GameMode.PVP)
                _pvpStarter.OnFightAuthKey(() =>
                {
                    InitiateConnection(data);
                });
            else
                InitiateConnection(data);
        }

        private void InitiateConnection(FightMatchingInfo fightMatchingInfo)
        {
            // Reset to Connecting so the join request counts as fresh. OnConnectHandler answers a
            // Connecting user who is already present by sending the asset bundles again.
            _clientState = ConnectState.Connecting;

            Debug.Log(fightMatchingInfo.Host + " " + fightMatchingInfo.Port);
            StartClient(GetConfig());
            _onConnected = () => StartCoroutine(ConnectToGame(fightMatchingInfo.FightId, fightMatchingInfo.AuthKey, fightMatchingInfo.Mode));
        }

        private void OnReconnectFight(FightInfo data)
        {
            // Ignored while a client is running. Otherwise it connects to the client host and port
            // stored in the fight info and joins with its fight id and auth key.
            if (!NetworkClient.active)
            {
                networkAddress = data.ClientHost.CurrentValue;
                networkPort = data.ClientPort.CurrentValue;
                Debug.Log(networkAddress + " " + networkPort);

                StartClient(GetConfig());
                _onConnected = () => StartCoroutine(ConnectToGame(data.FightId.CurrentValue.ToString(), data.AuthKey.CurrentValue, data.Mode));
            }
        }

        private IEnumerator ConnectToGame(string fightId, string authKey, GameMode mode)
        {
            // Waits one frame, so the request is published after the connect callback that started
            // this coroutine has returned.
            yield return null;
            CommandsStreams.Main.OnNext("Connector.connectToGame", fightId, authKey, mode, _clientState);
        }

        private IEnumerator ReconnectToGame(string fightId, string authKey)
        {
            yield return null;
            CommandsStreams.Main.OnNext("Connector.reconnectToGame", fightId, authKey, _clientState);
        }

        private void OnSendMessage(short msgType, BaseData data)
        {
            // Connect messages belong to the network path only. In a local mission every other
            // message goes to the local player, and it is dropped when there is none.
            if (msgType == MsgType.Connect)
                return;

            if (_localPlayer != null)
            {
                _localPlayer.HandleMessage(msgType, data);
            }
        }

        [UsedImplicitly]
        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _clientPool);
            Utils.DisposeAndSetNull(ref _spawnManager);
            Utils.DisposeAndSetNull(ref _subscriptions);
            Utils.DisposeAndSetNull(ref _pvpStarter);
        }

        [UsedImplicitly]
        private void OnDestroy()
        {
            // Removes the log hook added in Start. The state manager, id controller, control
            // channel and resource manager live until the object is destroyed, not merely until it
            // is disabled.
            Application.logMessageReceived -= HandleException;
            if (_stateManager != null)
            {
                _stateManager.Dispose();
                _stateManager = null;
            }
            Utils.DisposeAndSetNull(ref _idController);
            Utils.DisposeAndSetNull(ref _controlChannel);
            Utils.DisposeAndSetNull(ref _resourceManager);
        }

        [UsedImplicitly]
        public void Start()
        {
            Singleton<DoOnMainThread>.Instance.Init();
            _stateManager = new StateManager();
            Application.logMessageReceived += HandleException;
            // Turns off collisions between every pair of different game layers from 8 to 31.
            // Collisions within one layer stay on, so each game's physics acts only on its own
            // layer.
            for (int i = PHYSICS_START_LAYER; i < 32; i++)
            {
                for (int j = PHYSICS_START_LAYER; j < 32; j++)
                {
                    if (i != j)
                    {
                        Physics.IgnoreLayerCollision(i, j);
                    }
                }
            }
            // Clients use SERVER_CLIENT_PORT unless -client-port overrides it below.
            networkPort = SERVER_CLIENT_PORT;

            List<string> argList = Utils.ListOfStringsFromCommandLine();
            string outString = string.Empty;
            // These are plain command-line switches: -server hosts, -autorun connects as a client,
            // and -local selects the in-process control channel.
            bool auto = argList.IndexOf("-autorun") >= 0;
            bool server = argList.IndexOf("-server") >= 0;
            bool isTestServer = argList.IndexOf("-local") >= 0;
            if (Utils.GetArgument(argList, "-host", ref outString))
            {
                networkAddress = outString;
            }
            if (Utils.GetArgument(argList, "-port", ref outString))
            {
                // TryParse writes 0 when parsing fails, so the parsed value is kept only when
                // parsing succeeds.
                int port = _port;
                if (int.TryParse(outString, out port))
                {
                    _port = port;
                }
            }

            if (Utils.GetArgument(argList, "-deviceId", ref outString))
            {
                PlayerPrefs.SetString("deviceId", outString);
                PlayerPrefs.Save();
            }
            if (Utils.GetArgument(argList, "-client-port", ref outString))
            {
                int clientPort = networkPort;
                if (int.TryParse(outString, out clientPort))
                {
                    networkPort = clientPort;
                }
            }
            if (Utils.GetArgument(argList, "-storage-url", ref outString))
            {
                _storageDomain = outString.Replace("'", string.Empty);
            }

            if (Utils.GetArgument(argList, "-size-id", ref outString))
            {
                // On a bad value, TryParse leaves _sizeId at 0.
                int.TryParse(outString, out _sizeId);
            }

            if (server)
            {
                Application.runInBackground = true;
                Application.targetFrameRate = 30;

                //destroying browser object for servers for memory saving
                AuthServerBehaviour browser = FindObjectOfType<AuthServerBehaviour>();
                if (browser != null)
                {
                    Destroy(browser);
                }

                // Binds to all interfaces.
                networkAddress = "0.0.0.0";
                StartServer(GetConfig(), isTestServer);
            }
            else if (auto)
            {
                networkAddress = SERVER_IP;
                StartClient(GetConfig());
            }
        }

        public static bool IsStandaloneServer()
        {
            // Parses the command line again on every call instead of caching the result.
            List<string> argList = Assets.Scripts.Common.Utils.ListOfStringsFromCommandLine();
            return argList.IndexOf("-server") >= 0;
        }

        public GameObject CreateStatic(string prefabName)
        {
            // Returns the cached object for a prefab name. A failed load (null) is not cached, so
            // a later call tries again.
            if (_staticLayers.ContainsKey(prefabName))
            {
                return _staticLayers[prefabName];
            }

            var staticLayer = CreateLogic(prefabName, PHYSICS_STATIC_LAYER);
            if (staticLayer != null)
            {
                _staticLayers.Add(prefabName, staticLayer);
            }

            return staticLayer;
        }

        public GameObject CreateLogic(string prefabName, int layer)
        {
            // Prefabs are looked up under the Scenes folder. Only objects that carry colliders,
            // inactive ones included, are moved to the layer; other objects keep their layer.
            var path = Path.Combine("Scenes", prefabName);
            var prefab = ResourceManagment.ResourceManager.LoadSync(path);
            if (prefab == null)
            {
                Debug.LogWarning("Can't find prefab with name" + prefabName);
                return null;
            }

            var gameObject = Instantiate(prefab);
            gameObject.GetComponentsInChildren<Collider>(true).ToList().ForEach(collider => collider.gameObject.layer = layer);

            return gameObject;
        }
        [UsedImplicitly]
        public static bool IsOffline()
        {
            // True only when neither the client nor the server is running, as in a local mission.
            return !NetworkClient.active && !NetworkServer.active;
        }

        public static void RemoveNetworkComponents(GameObject go)
        {
            var network = go.GetComponent<NetworkIdentity>();
            if (network == null)
            {
                return;
            }

            //disabling the identity. if the parent gets unspawned, it will set all child identities to inactive
            network.enabled = false;

            var behaviors = new List<NetworkBehaviour>(go.GetComponents<NetworkBehaviour>());
            behaviors.ForEach(Destroy);

            //can't destroy this immediately. has to last till after unspawn
            Destroy(network);

            //re-activate for next spawn
            go.SetActive(true);
        }

        public static void RemoveClientComponents(GameObject gameObject)
        {
            // Hides and mutes the object instead of destroying components, so colliders and logic
            // stay active.
            foreach (var renderer in gameObject.GetComponentsInChildren<Renderer>())
            {
                renderer.enabled = false;
            }

            DisableComponent<AudioSource>(gameObject);
            DisableComponent<AnimatorEventActivator>(gameObject);
            DisableComponent<EffectTrigger>(gameObject);
            DisableComponent<CustomDeathEffect>(gameObject);
            DisableComponent<PlaySoundsByMechanimEvent>(gameObject);
            DisableComponent<UnitSpeechController>(gameObject);
        }

        private static void DisableComponent<T>(GameObject gameObject) where T : Behaviour
        {
            foreach (var audioSrc in gameObject.GetComponentsInChildren<T>())
            {
                audioSrc.enabled = false;
            }
        }

        public static int GetLayerMask(int layer)
        {
            // Returns the game's own layer plus bit 7 (128 = 1 << 7, the index
            // PHYSICS_STATIC_LAYER holds), so queries with this mask also hit the static objects
            // from CreateStatic. For example, layer 9 gives 512 | 128 = 640.
            return 1 << layer | 128;
        }

        //handle the exception on the server
        private void HandleException(string condition, string stackTrace, LogType type)
        {
            // Only exceptions are logged again, as errors with a timestamp; other log types are
            // ignored.
            if (type == LogType.Exception)
            {
                Debug.LogError(LogDateTime + condition + " " + stackTrace);
            }
        }

        private void OnDebugStartOffline(ILocalGame localGame)
        {
            // This debug start sends the start command without waiting for its answer and opens
            // the mission right away, so no predicted bonus is prepared.
            ConsoleManager.SampleTime("DEBUG !!! Start local game !!! WITHOUT OFFLINE BONUS !!! ");
            var startCommand = new StartFightCommand(localGame, UserInfo.GetUserInfo());
            localGame.FightId = startCommand.FightId;
            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", startCommand as GameCommandBase);
            StartCoroutine(OpenLocalGame(localGame));

            var userInfo = UserInfo.GetUserInfo();
            var context = userInfo.CachedSplashScreenContext;
            UIManager.OpenScreen(context.ScreenType, null, false);
        }

        private void OnStartOffline(ILocalGame localGame)
        {
            ConsoleManager.SampleTime("Start local game");

            // нужно потому что в модели залочившись можно обмануть сервер не закончив однопользовательскую игру
            var startCommand = new StartFightCommand(localGame, UserInfo.GetUserInfo());
            var localUserInfo = UserInfo.GetUserInfo();
            // Science is saved before the fight. The mission opens only after the auth server
            // accepts the start command; on error, the splash screen opened below is closed again.
            localUserInfo.SaveScienceBeforeFight();
            var context = localUserInfo.CachedSplashScreenContext;
            startCommand.OnSuccess += (data) => OnSuccessFightStart(data, localGame);
            startCommand.OnError += error =>
            {
                UIManager.CloseScreen(context.ScreenType);
                Debug.LogError(error);
            };

            // The mission takes its fight id from the command before it is sent, so both share one
            // fight id.
            localGame.FightId = startCommand.FightId;
            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", startCommand as GameCommandBase);
            UIManager.OpenScreen(context.ScreenType, null, false);
        }

        private void OnStartBaseDefenceTest(ILocalGame localGame)
        {
            ConsoleManager.SampleTime("Start base defence test game");

            var userInfo = UserInfo.GetUserInfo();
            var context = userInfo.CachedSplashScreenContext;

            // This test mode skips the start command entirely.
            StartCoroutine(OpenLocalGame(localGame));
            UIManager.OpenScreen(context.ScreenType, null, false);
        }

        private void OnSuccessFightStart(Dictionary<string, object> data, ILocalGame localGame)
        {
            // For PVE-like missions, the normal bonus log and the completion bonus log from the
            // reply are merged into one list and stored. OpenLocalGame publishes it once the fight
            // resources have loaded. PvP fights get no predicted bonus.
            if (localGame.GetPveType() == LocalGameType.Pve
                || localGame.GetPveType() == LocalGameType.Mine
                || localGame.GetPveType() == LocalGameType.BaseDefence
                || localGame.GetPveType() == LocalGameType.Terror
                )
            {
                var bonusLog = BonusLogInfo.TryGetBonusLogInfo("bonusLog", data, 1f);
                var completeBonusLog = BonusLogInfo.TryGetBonusLogInfo("completeBonusLog", data, 1f);

                var unitedBonus = new BonusLogInfo();
                unitedBonus = BonusLogInfo.TryCreateUnitedBonusLog(unitedBonus, bonusLog);
                unitedBonus = BonusLogInfo.TryCreateUnitedBonusLog(unitedBonus, completeBonusLog);
                UpdateUnconstrainedAndPrevBonusValue(unitedBonus);

                _predictedMissionBonus = new PredictedMissionBonus
                {
                    Bonus = unitedBonus,
                    MissionId = localGame.GetId(),
                };
            }

            StartCoroutine(OpenLocalGame(localGame));
        }

        private static void UpdateUnconstrainedAndPrevBonusValue([NotNull] BonusLogInfo unitedBonus)
        {
            var userInfo = UserInfo.GetUserInfo();
            foreach (var bonus in unitedBonus.Items)
            {
                var moneyBonus = bonus as BonusMoneyInfo;
                if (moneyBonus != null)
                {
                    // PrevValue becomes the user's current balance of that currency, and
                    // UnconstrainedValue becomes the bonus amount as given.
                    moneyBonus.PrevValue = userInfo.GetMoneyCount(moneyBonus.MoneyType.Code.ToString());
                    moneyBonus.UnconstrainedValue = moneyBonus.Value;
                }
            }
        }

        private IEnumerator OpenLocalGame(ILocalGame localGame)
        {
            // A mission that is already running blocks a second one. Clearing _onConnected keeps a
            // pending network join from firing when a connection comes up.
            if (_localPlayer != null)
            {
                yield break;
            }

            _onConnected = null;
            _localGame = localGame;

            Debug.Log("<color=yellow>" + SceneManager.GetActiveScene().name + "</color> CoreGameplay");
            if (SceneManager.GetActiveScene().name == GAMEPLAY_SCENE)
            {
                ConsoleManager.SampleTime("open local game");
            }
            else
            {
                // If another scene is active, the gameplay scene is loaded through the proxy
                // loader, and one physics step is awaited before the fight is loaded.
                yield return Singleton<Common.ProxySceneLoader>.Instance.LoadScene(GAMEPLAY_SCENE, null);

                yield return new WaitForFixedUpdate();

                ConsoleManager.SampleTime("gameplay scene was loaded");
            }

            var fight = localGame.GetFight(UserInfo.GetUserInfo());
            // The fight's resources load first; the mission actually starts only in the callback,
            // through OnLocalGameOpen.
            CommandsStreams.Main.OnNext("ResourcesManager.loadFight", fight, (Action)(() =>
            {
                OnLocalGameOpen();

                if (_predictedMissionBonus != null)
                    CommandsStreams.Main.OnNext("ScreenManager.EventPredictedBonusReceived", _predictedMissionBonus);
            }));
        }

        public static ConnectionConfig GetConfig()
        {
            // The order of AddChannel calls fixes the channel indexes: 0 control, 1 unreliable, 2
            // async loading. Client and server both build their config here, so both ends share
            // the same channels and limits. The timeouts are in milliseconds.
            var config = new ConnectionConfig();
            config.AddChannel(QosType.ReliableSequenced); // control channel
            config.AddChannel(QosType.Unreliable); // unreliable channel
            config.AddChannel(QosType.ReliableSequenced); // async loading

            config.AcksType = ConnectionAcksType.Acks128;
            config.PacketSize = 1400;
            config.FragmentSize = 500;
            config.MaxSentMessageQueueSize = 256;

            config.PingTimeout = 2000;
            config.ConnectTimeout = 4000;
            config.DisconnectTimeout = 6000;
            return config;
        }

        void StartClient(ConnectionConfig config)
        {
            // Every client start clears the game-over flag, keeps the app running in background
            // and cancels any reconnect countdown before UNet starts connecting.
            _gameOverRecieved = false;
            ChangeRunInBackground(true);
            _reconnectTime = -1;

            base.StartClient(null, config);
        }

        void StartServer(ConnectionConfig config, bool local)
        {
            // A second call while the server is running does nothing. Storage is loaded before
            // listening, and a failure to start is logged and quits the application.
            if (NetworkServer.active)
            {
                return;
            }

            Debug.Log(Utils.GetLogWithTime(string.Format("Try load storage")));
            GetStorage();
            // The server's games load their prefabs from Resources: no CoreGameplay scene brings a loader here.
            _resourceManager = new ResourceManagment.ResourceManager(this);

            try
            {
                Debug.Log(Utils.GetLogWithTime("Start unet server " + networkAddress + " " + networkPort));
                base.StartServer(config, MAX_CONNECTION);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Application.Quit();
            }

            // Handlers are registered after the server has started. Connect authenticates,
            // AssetBundlesLoaded completes joins, and every other type is routed by
            // OnHandleMessage to the Player of its connection.
            NetworkServer.RegisterHandler(MsgType.Connect, OnConnectHandler);
            NetworkServer.RegisterHandler(MsgType.AssetBundlesLoaded, OnAssetBundlesLoaded);

            NetworkServer.RegisterHandler(MsgType.Hp, OnHandleMessage<HpData>);
            NetworkServer.RegisterHandler(MsgType.WeaponChange, OnHandleMessage<WeaponChangeData>);
            NetworkServer.RegisterHandler(MsgType.Reload, OnHandleMessage<ReloadData>);
            NetworkServer.RegisterHandler(MsgType.SetConsumable, OnHandleMessage<ConsumableData>);
            NetworkServer.RegisterHandler(MsgType.UseConsumable, OnHandleMessage<UseConsumableData>);
            NetworkServer.RegisterHandler(MsgType.TargetRay, OnHandleMessage<TargetRayData>);
            NetworkServer.RegisterHandler(MsgType.ClickReload, OnHandleMessage<ClickReloadData>);
            NetworkServer.RegisterHandler(MsgType.Ready, OnHandleMessage<ReadyData>);
            NetworkServer.RegisterHandler(MsgType.Exit, OnHandleMessage<ExitData>);
            NetworkServer.RegisterHandler(MsgType.Surrendering, OnHandleMessage<SurrenderingData>);
            NetworkServer.RegisterHandler(MsgType.Fire, OnHandleMessage<FireData>);
            NetworkServer.RegisterHandler(MsgType.Hide, OnHandleMessage<HideData>);
            NetworkServer.RegisterHandler(MsgType.Move, OnHandleMessage<MoveData>);
            NetworkServer.RegisterHandler(MsgType.StopMove, OnHandleMessage<StopMoveData>);
            NetworkServer.RegisterHandler(MsgType.Health, OnHandleMessage<HealthData>);
            NetworkServer.RegisterHandler(MsgType.ConfirmState, OnHandleMessage<ConfirmStateData>);
            NetworkServer.RegisterHandler(MsgType.Respawn, OnHandleMessage<RespawnData>);
            NetworkServer.RegisterHandler(MsgType.GameEvent, OnHandleMessage<GameEventData>);
            NetworkServer.RegisterHandler(MsgType.CancelGrenadeAiming, OnHandleMessage<CancelGrenadeAimingData>);
            NetworkServer.RegisterHandler(MsgType.ChatMessage, OnHandleMessage<ChatMessageData>);
            NetworkServer.RegisterHandler(MsgType.ChatSticker, OnHandleMessage<ChatStickerData>);
            NetworkServer.RegisterHandler(MsgType.GrenadeAiming, OnHandleMessage<GrenadeAimingData>);
            NetworkServer.RegisterHandler(MsgType.Cheat, OnHandleMessage<CheatData>);
            NetworkServer.RegisterHandler(MsgType.GrenadeTarget, OnHandleMessage<GrenadeTargetData>);
            NetworkServer.RegisterHandler(MsgType.PsiBallTarget, OnHandleMessage<SetPsiBallTargetData>);
            NetworkServer.RegisterHandler(MsgType.SelectActiveConsumable, OnHandleMessage<SelectActiveConsumableData>);
            NetworkServer.RegisterHandler(MsgType.LockTarget, OnHandleMessage<LockTargetData>);
            NetworkServer.RegisterHandler(MsgType.UnlockTarget, OnHandleMessage<UnlockTargetData>);
            NetworkServer.RegisterHandler(MsgType.EnableExhausted, OnHandleMessage<EnableExhaustedData>);
            NetworkServer.RegisterHandler(MsgType.DisableExhausted, OnHandleMessage<DisableExhaustedData>);

            try
            {
                // -local selects the in-process control channel and anything else the proxy
                // channel. The channel is given the size id, the client port and the process id,
                // and it is started against localhost on _port.
                _controlChannel = local ? (IControlChannel)new LocalControlChannel() : new ProxyControlChannel();

                var additionalData = new Dictionary<string, object>
                {
                    { "sizeId", _sizeId },
                    { "port", networkPort },
                    { "pid", GetPID() }
                };
                _controlChannel.Start("localhost", _port, additionalData);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Application.Quit();
            }

            Debug.Log(Utils.GetLogWithTime(string.Format("Start server on clients port :{0}", networkPort)));
        }

        private int GetPID()
        {
            return System.Diagnostics.Process.GetCurrentProcess().Id;
        }

        public ServerData.Storage GetStorage()
        {
            // Built lazily on first use, then shared.
            return _storage ?? (_storage = CreateStorage());
        }

        private ServerData.Storage CreateStorage()
        {
            // The config URL depends on the storage domain and the device language.
            var lang = Utils.GetLanguageCode();
            var url = DataManager.StorageDataManager.GetRemoteConfigUrl(_storageDomain, lang, "je");
            return DataManager.StorageDataManager.CreateDatabaseFromResources(url).Storage;
        }

        public override void OnServerConnect(NetworkConnection conn)
        {
            Debug.Log(conn + " " + conn.address + " " + conn.hostId);
            base.OnServerConnect(conn);
        }

        public override void OnServerDisconnect(NetworkConnection conn)
        {
            // A clean disconnect removes the player from every game and disposes it. A disconnect
            // with an error only takes the player out of spawning and marks it disconnected,
            // keeping it in _players so the same user can reconnect.
            if (conn.lastError == NetworkError.Ok)
            {
                RemovePlayer(conn);
            }
            else
            {
                if (conn != null && _players.ContainsKey(conn))
                {
                    Player player = _players[conn];
                    SpawnManager.RemovePlayer(player);
                    player.Disconnect();
                }
                Debug.Log(Utils.GetLogWithTime("Player was disonnected with error " + conn.lastError));
            }
            base.OnServerDisconnect(conn);
        }

        public void RemovePlayer(NetworkConnection conn)
        {
            Debug.Log(Utils.GetLogWithTime("Remove player " + conn));
            if (conn != null && _players.ContainsKey(conn))
            {
                // Every game is told to remove this player before it is disposed and forgotten.
                Games.ForEach(game => game.Remove(_players[conn], true));
                //destroying all the gameobject for the player
                _players[conn].Dispose();
                _players.Remove(conn);
            }
        }

        public void OnConnectHandler(NetworkMessage netMsg)
        {
            CustomMessage<ConnectData> message = netMsg.ReadMessage<CustomMessage<ConnectData>>();

            ConnectData data = message.Data;
            NetworkConnection conn = netMsg.conn;

            // Fight ids are compared as strings. An unknown fight, an auth key missing from that
            // fight's players, or a connection that already has a player is rejected with an
            // error.
            Game game = Games.Find(i => i.Info.FightId.ToString() == data.FightId);

            Debug.Log("Player fight id " + data.FightId);

            if (game == null)
            {
                SendError("errorGameNotFound", conn);
                return;
            }

            PlayerInfo info = game.Info.Players.Find((item) => item.AuthKey == data.AuthKey);

            if (info == null || _players.ContainsKey(conn))
            {
                SendError("errorWrongAuthKey", conn);
                return;
            }

            // A user already present under another connection is a reconnect, and the player moves
            // to the new connection. A closed game or a dead player gets the game-over data; a
            // Connecting state gets the asset bundles again; any other state gets nothing more
            // here.
            foreach (var connection in _players.Keys)
            {
                if (_players[connection].Id == info.UserId)
                {
                    Player currentPlayer = _players[connection];
                    ReplacePlayer(connection, conn, currentPlayer);
                    Game currentGame = currentPlayer.CurrentGame;
                    if (currentGame.IsClose || !Game.IsAlive(currentPlayer))
                        currentPlayer.Send(MsgType.GameOver, currentGame.GetGameOverData(currentPlayer));
                    else if (data.State == ConnectState.Connecting)
                        currentPlayer.Send(MsgType.AssetBundles, game.GetAssetBundlesData());
                    return;
                }
            }

            // A new player is added, and the world is sent only once the game is full.
            var player = new Player(conn, info, game, Player.PlayerType.Player);
            player.RegisterHandlers();
            _players.Add(conn, player);

            Debug.Log(Utils.GetLogWithTime("Player " + info.UserId + " was addded"));

            if (game.IsFull())
            {
                game.SendWorld();
            }
        }

        private void AddReconnectPlayer(Player player, NetworkConnection connection)
        {
            // Sends the asset bundles on the new connection and parks the player until
            // OnAssetBundlesLoaded reports that they are loaded.
            var data = player.CurrentGame.GetAssetBundlesData();
            connection.Send(MsgType.AssetBundles, new CustomMessage<AssetBundlesData>(data));
            player.ReconnectTimeout = 80f;
            _reconnectedPlayers[connection] = player;
        }

        private void ReplacePlayer(NetworkConnection oldConnection, NetworkConnection newConnection, Player player)
        {
            // Removing the old key first also handles the case where the old and new connections
            // are the same; adding first would throw on the duplicate key. The player returns to
            // spawning and is restored only after its connection is swapped.
            _players.Remove(oldConnection);
            player.ReplaceConnection(newConnection);
            _players.Add(newConnection, player);
            SpawnManager.AddPlayer(player);
            player.Restore();
        }

        private void OnAssetBundlesLoaded(NetworkMessage netMsg)
        {
            var data = netMsg.ReadMessage<CustomMessage<AssetBundlesLoadedData>>().Data;
            var conn = netMsg.conn;

            // A parked, reconnected player moves onto this connection and rejoins the running game
            // with accept data, the start message, the HUD state and the consumables, and is then
            // unparked; if the game is closed, the connection gets an error instead. A normal
            // player just receives the event, and an unknown connection gets an error.
            if (_reconnectedPlayers.ContainsKey(conn))
            {
                var player = _reconnectedPlayers[conn];
                if (player.CurrentGame.IsClose)
                {
                    SendError("errorGameNotFound", conn);
                }
                else
                {
                    Debug.Log(Utils.GetLogWithTime("Reconnected play was loaded assets " + player.Id));
                    ReplacePlayer(player.Connection, conn, player);
                    var acceptData = player.CurrentGame.GetAcceptData();
                    acceptData.PlayerId = player.Id;
                    player.Send(MsgType.Accept, acceptData);
                    player.SendStartGame(player.CurrentGame.MissionFightIndex);
                    player.Send(MsgType.HudState, HudStateData.Create(true, HudStateData.HudState.Game, -1));
                    player.SendConsumablesState();
                    _reconnectedPlayers.Remove(conn);
                }
            }
            else if (_players.ContainsKey(conn))
            {
                _players[conn].OnAssetBundlesLoaded(MsgType.AssetBundlesLoaded, data);
            }
            else
            {
                SendError("errorGameNotFound", conn);
            }
        }

        private void SendError(string error, NetworkConnection conn)
        {
            ErrorData errorData = ErrorData.Create(error);
            Debug.Log(Utils.GetLogWithTime("Send error " + error));
            // Without a connection, the error is published locally under its own event name. With
            // one, it is sent only when the connection is ready and connected; otherwise it is
            // just logged.
            if (conn == null)
            {
                CommandsStreams.Main.OnNext(errorData.EventName, errorData);
            }
            else
            {
                if (conn.isReady && conn.isConnected)
                    conn.Send(MsgType.Error, new CustomMessage<ErrorData>(errorData));
            }
        }

        public override void OnClientConnect(NetworkConnection conn)
        {
            // Any connection coming up cancels the countdown. If gameplay is already loaded, as on
            // a reconnect, _onConnected runs at once and the reconnect screen closes; otherwise
            // sounds fade out, gameplay loads and _onConnected runs afterwards.
            _reconnectTime = -1;

            base.OnClientConnect(conn);

            Debug.Log("OnClientConnect");

            CommandsStreams.Main.OnNext("Connector.resetNetworkClient");
            _clientPool.Init();

            if (SceneManager.GetSceneByName(GAMEPLAY_SCENE).isLoaded)
            {
                if (_onConnected != null)
                {
                    _onConnected();
                }
                UIManager.CloseScreen(ScreenType.FightReconnectScreen);
            }
            else
            {
                CommandsStreams.Main.OnNext("SoundManager.FadeAllOut");
                Singleton<Common.ProxySceneLoader>.Instance.LoadScene(GAMEPLAY_SCENE, () =>
                {
                    if (_onConnected != null)
                    {
                        _onConnected();
                    }
                });
            }
        }

        public override void OnStopClient()
        {
            base.OnStopClient();

            // Client objects are unspawned with the game-over flag, the countdown is cancelled and
            // the pool is cleared. Only an unexpected stop loads the base scene, whose callback
            // shows the disconnect popup; for example, an expired countdown arrives here with both
            // flags false.
            CommandsStreams.Main.OnNext("ClientPool.unspawnAll", _gameOverRecieved);
            _reconnectTime = -1;

            ChangeRunInBackground(false);
            _clientPool.Clear();

            bool isNeedLoadBase = !_gameOverRecieved && !_gameManuallyClosed;
            Debug.Log("OnStopClient " + isNeedLoadBase);

            if (isNeedLoadBase)
            {
                Singleton<Common.ProxySceneLoader>.Instance.LoadScene(BASE_LOGIC_SCENE, OnClientDisconnect);
            }
        }

        public override void OnClientDisconnect(NetworkConnection conn)
        {
            Debug.Log("OnClientDisconnect " + conn.lastError + " " + _reconnectTime);

            // A normal game end or a clean disconnect goes to the base handler. A drop with an
            // error starts the countdown from the PvP settings unless one is already running, so
            // repeated drops do not extend it. It then opens the reconnect screen, clears client
            // objects and starts DNS resolution.
            if (_gameOverRecieved || conn.lastError == NetworkError.Ok)
            {
                base.OnClientDisconnect(conn);
            }
            else
            {
                if (_reconnectTime <= 0)
                {
                    _reconnectTime = ServerData.Storage.GetStorage().PvpSettings.ReconnectTimeout;
                }
                UIManager.OpenScreen(ScreenType.FightReconnectScreen, new object(), false);
                ClientScene.DestroyAllClientObjects();
                CommandsStreams.Main.OnNext("ClientPool.unspawnAll", false);
                ResolveDNS();
            }
        }

        private void ResolveDNS()
        {
            Debug.Log("ResolveDNS");
            var fightInfo = UserInfo.GetUserInfo().FightInfo;
            string host = fightInfo.ClientHost.CurrentValue;
            GetHostAddressesCallback(host);
        }

        internal void GetHostAddressesCallback(string host)
        {
            try
            {
                // Dns.GetHostAddresses blocks until it returns. With no address or a socket error,
                // a retry is queued on the main thread; otherwise the first address goes to
                // Reconnect, also on the main thread.
                var addresses = Dns.GetHostAddresses(host);
                if (addresses.Length == 0)
                {
                    Debug.Log("Can't resolve dns");
                    //restart resolve
                    Singleton<DoOnMainThread>.Instance.Invoke(TryResolveDns());
                }
                else
                {
                    Debug.Log("Dns was resolved");
                    host = addresses[0].ToString();
                    Singleton<DoOnMainThread>.Instance.Invoke(() => Reconnect(host));
                }
            }
            catch (System.Net.Sockets.SocketException e)
            {
                Debug.Log("Can't resolve dns " + e.Message);
                Singleton<DoOnMainThread>.Instance.Invoke(TryResolveDns());
            }
        }

        private void Reconnect(string host)
        {
            Debug.Log("Reconnect " + host);
            // Does nothing once the countdown has run out. Otherwise, the next connection sends a
            // reconnect request with the stored fight id and key instead of a fresh join, and the
            // client switches to the resolved host on the fight's client port.
            if (_reconnectTime <= 0)
            {
                return;
            }

            var fightInfo = UserInfo.GetUserInfo().FightInfo;
            var fightId = fightInfo.FightId.CurrentValue.ToString();
            var authKey = fightInfo.AuthKey.CurrentValue;
            var port = fightInfo.ClientPort.CurrentValue;
            _onConnected = () => StartCoroutine(ReconnectToGame(fightId, authKey));
            client.ReconnectToNewHost(host, port);
        }

        IEnumerator TryResolveDns()
        {
            // Retries once per second, and only while the countdown is still running, so the
            // retries end when it expires.
            yield return new WaitForSeconds(1);
            if (_reconnectTime > 0)
            {
                ResolveDNS();
            }
        }

        public override void OnClientError(NetworkConnection conn, int errorCode)
        {
            NetworkError error = (NetworkError)errorCode;
            Debug.LogError("OnClientError " + error);

            // These errors are only logged. Any other error clears the client pool, stops
            // background running and returns to the base scene, which then shows the disconnect
            // popup.
            if (error == NetworkError.BadMessage || error == NetworkError.DNSFailure || error == NetworkError.NoResources || error == NetworkError.Timeout)
            {
                return;
            }

            _clientPool.Clear();
            ChangeRunInBackground(false);
            base.OnClientError(conn, errorCode);
            Singleton<Common.ProxySceneLoader>.Instance.LoadScene(BASE_LOGIC_SCENE, OnClientDisconnect);
        }

        private void OnClientDisconnect()
        {
            StartCoroutine(ShowDisconnnectPopup());
        }

        public static IEnumerator ShowDisconnnectPopup()
        {
            yield return null;//чтобы можно было еще очистить стек окон
            string notificationText = GeneratorUtils.GetPhrase(ServerData.Storage.GetStorage(), "Error_Connect_Pvp");
            UIManager.OpenScreen(ScreenType.Notification, Utils.WrapToContext(notificationText), false);
        }

        private void OnHandleMessage<T>(NetworkMessage netMsg) where T : BaseData, new()
        {
            // Messages from connections without an authenticated Player, meaning no successful
            // Connect yet, are dropped unread.
            if (_players.ContainsKey(netMsg.conn))
            {
                var message = netMsg.ReadMessage<CustomMessage<T>>();
                _players[netMsg.conn].HandleMessage(netMsg.msgType, message.Data);
            }
        }

        /// <summary>
        /// Метод впрыгивающий на слой сервера и клиента. На сервере он должен удалять по сети, а на клиенты
        /// вызывать ecs. !!!!! Это спроксировано только для сервера!!!!
        /// Метод предотвращает ошибки после того, как боты перешли на новую логику. 
        /// </summary>
        /// <param name="gameobject"></param>
        public static void UnSpawn(GameObject gameobject)
        {
            if (NetworkServer.active)
            {
                NetworkServer.UnSpawn(gameobject);
            }
            else
            {
                Destroy(gameobject);
            }
        }

        public void Update()
        {
            // _reconnectTime counts down in game seconds while reconnecting. When it reaches zero,
            // the game-over flag is cleared so that OnStopClient returns to the base scene.
            if (_reconnectTime > 0)
            {
                _reconnectTime -= GameTime.DeltaTime;
                if (_reconnectTime <= 0)
                {
                    Debug.Log("Stop client by reconnect timeout");
                    _gameOverRecieved = false;
                    StopClient();
                }
            }

            UpdateLogic();
        }

        Game AddGame(GameInfo info, ILocalGame localGame = null, int fightId = 0)
        {
            // Picks the lowest layer from 8 upward that no game uses; for example, with games on 8
            // and 9 the new one gets 10. The range covers 8 to 39, so the check rejects 32 and
            // above, leaving 24 usable layers (8 to 31). When no layer is left it returns null,
            // and OnStartGame reports that as an error.
            var sceneList = Games.ConvertAll((Game g) => g.Layer);
            int firstFreeLayer = Enumerable.Range(PHYSICS_START_LAYER, PHYSICS_LAYER_COUNT).Except(sceneList).First();
            if (firstFreeLayer >= PHYSICS_LAYER_COUNT)
            {
                Debug.LogError("The layer needs to be in the range [0...31]");
                return null;
            }

            var game = Game.CreateGame(info, firstFreeLayer, this, localGame, fightId);
            // PvP bots are created before the game joins the list.
            game.CreatePvpBots();
            Games.Add(game);
            return game;
        }

        /// <summary>
        /// Holds the indexes of games to drop in the current UpdateLogic pass; the array is reused
        /// on every pass.
        /// </summary>
        int[] _removeList = new int[MAX_CONNECTION];
        /// <summary>
        /// -1 means no reconnect is in progress; a positive value is the number of seconds left.
        /// </summary>
        private float _reconnectTime = -1;

        public void UpdateLogic()
        {
            _spawnManager.UpdateLogic();
            if (_controlChannel != null) _controlChannel.Update();

            int removeCount = 0;
            for (int index = 0; index < Games.Count; index++)
            {
                // Each game is updated inside its own try block, so an exception in one game does
                // not stop the others from updating.
                try
                {
                    Game game = Games[index];
                    // A game is dropped when it is closed, its close timeout has run out, and it
                    // is an autotest game or has no players left. It is torn down now and removed
                    // from the list after the loop.
                    if ((game.Info.IsAutotestGame || (game.Capacity == 0)) && game.IsClose && game.CloseTimeout <= 0)
                    {
                        _removeList[removeCount++] = index;
                        game.RemoveGame();
                        continue;
                    }

                    // Accept is sent when the game is full and loaded and has not been accepted
                    // yet.
                    if (game.IsFull() && game.Loaded && !game.Accepted)
                    {
                        game.SendAcceptToClients();
                    }

                    game.UpdateLogic();
                }
                catch (Exception e)
                {
                    Debug.LogError(Utils.GetLogWithTime(e.Message + " " + e.StackTrace));
                }
            }

            //delete dead games
            try
            {
                // The indexes were collected in ascending order, so removing from the last one
                // backward keeps the earlier ones valid. Each game's layer is also released from
                // the state manager.
                for (var index = removeCount - 1; index >= 0; --index)
                {
                    if (_stateManager != null)
                    {
                        var game = Games[_removeList[index]];
                        _stateManager.Remove(game.Layer);
                    }
                    Games.RemoveAt(_removeList[index]);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(Utils.GetLogWithTime(e.Message + " " + e.StackTrace));
            }
        }

        public void LateUpdate()
        {
            for (int i = 0; i < Games.Count; ++i)
            {
                Games[i].LateUpdate();
            }

            if (_stateManager == null)
            {
                return;
            }

            // The server passes all games to the state manager; a client only runs the manager's
            // late update.
            if (NetworkServer.active)
            {
                _stateManager.Update(Games);
            }
            else if (NetworkClient.active)
            {
                _stateManager.LateUpdate();
            }
        }

        private void OnFlushAuth()
        {
            foreach (var game in Games)
            {
                // Non-PvP games are stopped for the Blue group before the local mission closes;
                // PvP games keep running.
                if (game.Mode != GameMode.PVP)
                    game.Stop(Groups.Blue, false);
            }

            OnLocalGameClose();
        }

        private void OnGetStorage(Action<Storage> callback)
        {
            // This can pass null when storage has not yet been loaded by GetStorage, OnUpdateData
            // or a local mission.
            callback(_storage);
        }

        private void ChangeRunInBackground(bool value)
        {
            Debug.Log("ChangeRunInBackground " + value);
            Application.runInBackground = value;
        }
    }
}
