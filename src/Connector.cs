/*
 * Bridges the Unity networking client and the CommandsStreams event bus in both directions. Each
 * message type registered in SetNetworkClient is read as a CustomMessage<T> and republished on
 * CommandsStreams.Main under its payload's EventName, and the bytes it used are reported for
 * stats. Outgoing data arrives as send commands on the bus and goes either to the socket or,
 * during a local game, onto CommandsStreams.Network. Bus subscriptions exist only between OnEnable
 * and OnDisable, and the client is bound in Start or again on EVENT_RESET_NETWORK_CLIENT. The exit
 * paths send ExitData, leave local mode and then reload the Base scene, with or without a splash
 * screen or an error popup.
 */
using Assets.Scripts.Common;
using Common;
using Network;
using Network.Client.Scores;
using UI.Screens.Common;
using UI.Screens.SplashScreen;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// As a MonoBehaviour its Unity callbacks drive the setup: Start binds the client, and OnEnable and
/// OnDisable add and remove the bus subscriptions.
/// </summary>
public class Connector : MonoBehaviour
{
	public const string LOCAL_AUTH_KEY = "localAuthKey";
	public const string PLAYER_PREFIX = "p";
	public const string BOT_PREFIX = "e";
	/// <summary>
	/// Keys on the CommandsStreams bus. This class itself subscribes to or publishes only the
	/// connect, close game, local game open and close, exit, send, reset, game over and fight game
	/// over keys.
	/// </summary>
	public const string EVENT_CHEAT = "Connector.cheat";
	public const string EVENT_SHOOT = "Connector.shoot";
	public const string EVENT_CONNECT = "Connector.connect";
	public const string EVENT_HP_CHANGE = "Connector.hit";
	/// <summary>
	/// This is an alias of EVENT_HP_CHANGE, so subscribers under either name receive the same
	/// events.
	/// </summary>
	public const string EVENT_HIT = EVENT_HP_CHANGE;
	public const string EVENT_DEAD = "Connector.dead";
	public const string EVENT_RESPAWN = "Connector.respawn";
	public const string EVENT_GAME_OVER = "Connector.gameOver";
	public const string EVENT_START_RELOAD = "Connector.startReload";
	public const string EVENT_STOP_RELOAD = "Connector.stopReload";
	public const string EVENT_CONTENT_LOAD = "Connector.contentLoad";
	public const string EVENT_START_GAME = "Connector.startGame";
	public const string EVENT_RELOAD_RESULT = "Connector.reloadResult";
	public const string EVENT_RELOAD_BUFF_START = "Connector.reloadBuffStart";
	public const string EVENT_RELOAD_BUFF_STOP = "Connector.reloadBuffStop";
	public const string EVENT_DESTROY_DESTRUCTIBLE = "Connector.destroyDestructible";
	public const string EVENT_DAMAGE_DESTRUCTIBLE = "Connector.damageDestructible";
	public const string EVENT_TARGET_CAPTURE = "Connector.captureTarget";
	public const string EVENT_CLOSE_GAME = "Connector.closeGame";
	public const string EVENT_AMMO_COUNT_CHANGED = "Connector.ammoCountChanged";
	public const string EVENT_MAP_POINTS_CHANGED = "Connector.MapPointsChanged";
	public const string EVENT_WEAPON_CHANGE = "Connector.weaponChange";
	public const string EVENT_CONSUMABLE_CHANGE = "Connector.consumableChanged";
	public const string EVENT_FIGHT_CONSUMABLE_DATA = "Connector.fightConsumableData";
	public const string EVENT_SELECT_ACTIVE_CONSUMABLE = "Connector.selectActiveConsumable";
	public const string EVENT_PSI_POWER_CHANGED = "Connector.psiPowerChanged";
	public const string EVENT_SPAWN_NEXT_WAVE = "Connector.spawnNextWave";
	public const string EVENT_SET_HEALTH = "Connector.setHealth";
	public const string EVENT_FRAME_RECIEVED = "Connector.frameRecieved";
	public const string EVENT_ANIMATOR_FRAME_RECIEVED = "Connector.animatorFrameRecieved";
	public const string EVENT_PVP_SCORE = "Connector.pvpScore";
	public const string EVENT_PVP_TIMER = "Connector.pvpTimer";
	public const string EVENT_GAME_EVENT = "Connector.gameEvent";
	public const string EVENT_SEND_TARGET_DATA = "Connector.sendTargetData";
	public const string EVENT_FIGHT_AUTHKEY = "Connector.fightAuthKey";
	public const string EVENT_CONNECT_TO_GAME = "Connector.connectToGame";
	public const string EVENT_RECONNECT_TO_GAME = "Connector.reconnectToGame";
	public const string EVENT_LASER = "Connector.laser";
	public const string EVENT_AIMING_NOTIFICATION = "Connector.aimingNotification";
	public const string EVENT_LOCK_CONSUMABLE = "Connector.lockConsumable";
	public const string EVENT_LOCK_AIMING = "Connector.lockAiming";
	public const string EVENT_CHOSEN_ABILITY = "Connector.chosenAbility";
	public const string EVENT_MOVE_STATE = "Connector.moveState";
	public const string EVENT_CHAT_MESSAGE = "Connector.chatMessage";
	public const string EVENT_CHAT_STICKER = "Connector.chatSticker";
	public const string EVENT_OFFER_RESURRECT = "Connector.offerResurrect";
	public const string EVENT_GROUP_DAMAGE_BONUS_CHANGED = "Connector.groupDamageBonusChanged";
	public const string EVENT_CHAIN_ATTACK = "Connector.EventChainAttack";
	public const string EVENT_CHANGE_FIGHT_PROGRESS = "Connector.EventChangeFightProgress";
	public const string EVENT_GRENADE_AIMING = "Connector.grenadeAiming";
	public const string EVENT_CANCEL_GRENADE_AIMING = "Connector.EventCancelGrenadeAiming";
	public const string EVENT_DOT_DAMAGE = "Connector.gotDamage";
	/// <summary>
	/// This is an alias of EVENT_DOT_DAMAGE, so both names reach the same subscribers.
	/// </summary>
	public const string EVENT_GOT_DAMAGE = EVENT_DOT_DAMAGE;
	public const string EVENT_RESET_NETWORK_CLIENT = "Connector.resetNetworkClient";
	public const string EVENT_SEND_MESSAGE = "Connector.sendMessage";
	public const string EVENT_SEND_UNRELIABLE_MESSAGE = "Connector.sendUnreliableMessage";
	public const string EVENT_LOCAL_GAME_OPEN = "Connector.localGameOpen";
	public const string EVENT_LOCAL_GAME_CLOSE = "Connector.localGameClose";
	public const string EVENT_ACTIVATE_SUBSCENE = "Connector.activateSubscene";
	public const string EVENT_EXPLOSION = "Connector.explosion";
	public const string EVENT_HUD_STATE_CHANGED = "Connector.hudStateChanged";
	public const string EVENT_EXIT = "Connector.exit";
	public const string EVENT_EXIT_WITHOUT_SPLASH = "Connector.exitWithoutSplash";
	public const string EVENT_UNIT_INIT = "Connector.unitInit";
	public const string EVENT_MOVE = "Connector.move";
	public const string EVENT_ANIMATOR_PARAMETER = "Connector.animatorParameter";
	public const string EVENT_ASSETSBUNDLES = "Connector.assetsBundles";
	public const string EVENT_ASSETSBUNDLESLOADED = "Connector.assetsBundlesLoaded";
	public const string EVENT_UPDATE_CLIENT_STATE = "Connector.updateClientState";
	public const string EVENT_START_BOT_TIMER = "Connector.startBotTimer";
	public const string FIGHT_GAME_OVER = "Connector.fightGameOver";

	public static int LocalFightId = -1;

	/// <summary>
	/// The client whose handlers were registered. SetNetworkClient compares it with
	/// NetworkManager.singleton.client so that handlers are not registered twice on the same
	/// instance.
	/// </summary>
	private NetworkClient _networkClient;
	/// <summary>
	/// Created in OnEnable and disposed in OnDisable, so a disabled Connector neither sends nor
	/// reacts to exit, connect or error commands.
	/// </summary>
	private Yarx.CompositeDisposable _subscriptions;
	private Tools.NetworkStats _networkStats;
	
	/// <summary>
	/// When true, Send and SendUnreliable publish on CommandsStreams.Network instead of using the
	/// socket. OnLocalGameOpen sets it and Exit clears it.
	/// </summary>
	private bool _isLocalGame;
	/// <summary>
	/// Set by the first EVENT_GAME_OVER or FIGHT_GAME_OVER. Once set, further GameOverData from the
	/// network and further FIGHT_GAME_OVER commands are not forwarded.
	/// </summary>
	private bool _receivedGameOverData;
	
	/// <summary>
	/// Binds only when a client is active and none is bound yet. Otherwise binding waits for
	/// EVENT_RESET_NETWORK_CLIENT.
	/// </summary>
	private void Start()
	{
		if (NetworkClient.active && _networkClient == null)
		{
			SetNetworkClient();
		}
	}

	/// <summary>
	/// If the singleton's client is the same instance as the bound one, this returns and nothing is
	/// registered again. If it is a different instance, for example after a reset, every handler is
	/// registered on the new client.
	/// </summary>
	private void SetNetworkClient()
	{
		if (_networkClient == NetworkManager.singleton.client)
		{
			return;
		}
		
		_networkClient = NetworkManager.singleton.client;
		
		// Every message type goes to the same generic handler, and T selects the payload class it
		// is deserialized into. A type that is not registered here is never forwarded to the bus.
		_networkClient.RegisterHandler(Network.AcceptData.MsgType, OnHandleMessage<Network.AcceptData>);
		_networkClient.RegisterHandler(Network.StartGameData.MsgType, OnHandleMessage<Network.StartGameData>);
		_networkClient.RegisterHandler(Network.ShootData.MsgType, OnHandleMessage<Network.ShootData>);
		_networkClient.RegisterHandler(Network.HpData.MsgType, OnHandleMessage<Network.HpData>);
		_networkClient.RegisterHandler(Network.MovementStateData.MsgType, OnHandleMessage<Network.MovementStateData>);
		_networkClient.RegisterHandler(Network.DeathData.MsgType, OnHandleMessage<Network.DeathData>);
		_networkClient.RegisterHandler(Network.SpawnNextWaveData.MsgType, OnHandleMessage<Network.SpawnNextWaveData>);
		_networkClient.RegisterHandler(Network.WeaponChangeData.MsgType, OnHandleMessage<Network.WeaponChangeData>);
		_networkClient.RegisterHandler(Network.GameOverData.MsgType, OnHandleMessage<Network.GameOverData>);
		_networkClient.RegisterHandler(Network.ReloadData.MsgType, OnHandleMessage<Network.ReloadData>);
		_networkClient.RegisterHandler(Network.ConsumableData.MsgType, OnHandleMessage<Network.ConsumableData>);
		_networkClient.RegisterHandler(Network.ReloadedData.MsgType, OnHandleMessage<Network.ReloadedData>);
		_networkClient.RegisterHandler(Network.ClickReloadData.MsgType, OnHandleMessage<Network.ClickReloadData>);
		_networkClient.RegisterHandler(Network.DestroyDestructibleData.MsgType, OnHandleMessage<Network.DestroyDestructibleData>);
		_networkClient.RegisterHandler(Network.DamageDestructibleData.MsgType, OnHandleMessage<Network.DamageDestructibleData>);
		_networkClient.RegisterHandler(Network.PointsStateData.MsgType, OnHandleMessage<Network.PointsStateData>);
		_networkClient.RegisterHandler(Network.HealthData.MsgType, OnHandleMessage<Network.HealthData>);
		_networkClient.RegisterHandler(Network.AmmoCountData.MsgType, OnHandleMessage<Network.AmmoCountData>);
		_networkClient.RegisterHandler(Network.StateData.MsgType, OnHandleMessage<Network.StateData>);
		_networkClient.RegisterHandler(Network.RespawnData.MsgType, OnHandleMessage<Network.RespawnData>);
		_networkClient.RegisterHandler(Network.TimerData.MsgType, OnHandleMessage<Network.TimerData>);
		_networkClient.RegisterHandler(Network.ActivateSubscene.MsgType, OnHandleMessage<Network.ActivateSubscene>);
		_networkClient.RegisterHandler(Network.ExplosionData.MsgType, OnHandleMessage<Network.ExplosionData>);
		_networkClient.RegisterHandler(Network.HudStateData.MsgType, OnHandleMessage<Network.HudStateData>);
		_networkClient.RegisterHandler(Network.GameEventData.MsgType, OnHandleMessage<Network.GameEventData>);
		_networkClient.RegisterHandler(Network.SendTargetRayData.MsgType, OnHandleMessage<Network.SendTargetRayData>);
		_networkClient.RegisterHandler(Network.LaserData.MsgType, OnHandleMessage<Network.LaserData>);
		_networkClient.RegisterHandler(Network.LockConsumablesData.MsgType, OnHandleMessage<Network.LockConsumablesData>);
		_networkClient.RegisterHandler(Network.ChainAttackData.MsgType, OnHandleMessage<Network.ChainAttackData>);
		_networkClient.RegisterHandler(Network.LockAiming.MsgType, OnHandleMessage<Network.LockAiming>);
		_networkClient.RegisterHandler(Network.ChosenAbilityData.MsgType, OnHandleMessage<Network.ChosenAbilityData>);
		_networkClient.RegisterHandler(Network.GrenadeAimingData.MsgType, OnHandleMessage<Network.GrenadeAimingData>);
		_networkClient.RegisterHandler(Network.UnitData.MsgType, OnHandleMessage<Network.UnitData>);
		_networkClient.RegisterHandler(Network.DotDamageData.MsgType, OnHandleMessage<Network.DotDamageData>);
		_networkClient.RegisterHandler(Network.AnimatorParameterData.MsgType, OnHandleMessage<Network.AnimatorParameterData>);
		_networkClient.RegisterHandler(Network.AssetBundlesData.MsgType, OnHandleMessage<Network.AssetBundlesData>);
		_networkClient.RegisterHandler(Network.TargetCaptureData.MsgType, OnHandleMessage<Network.TargetCaptureData>);
		_networkClient.RegisterHandler(Network.ChatMessageData.MsgType, OnHandleMessage<Network.ChatMessageData>);
		_networkClient.RegisterHandler(Network.ChatStickerData.MsgType, OnHandleMessage<Network.ChatStickerData>);
		_networkClient.RegisterHandler(Network.OfferResurrectData.MsgType, OnHandleMessage<Network.OfferResurrectData>);
		_networkClient.RegisterHandler(Network.CameraZoomTargetData.MsgType, OnHandleMessage<Network.CameraZoomTargetData>);
		_networkClient.RegisterHandler(Network.ErrorData.MsgType, OnHandleMessage<Network.ErrorData>);
		_networkClient.RegisterHandler(Network.GroupDamageBonusData.MsgType, OnHandleMessage<Network.GroupDamageBonusData>);
		_networkClient.RegisterHandler(Network.PsiPowerData.MsgType, OnHandleMessage<Network.PsiPowerData>);
		_networkClient.RegisterHandler(Network.Client.Scores.PvpScoreUpdateData.MsgType, OnHandleMessage<Network.Client.Scores.PvpScoreUpdateData>);
		_networkClient.RegisterHandler(Network.AnimatorStateData.MsgType, OnHandleMessage<Network.AnimatorStateData>);
		_networkClient.RegisterHandler(Network.AimingNotificationData.MsgType, OnHandleMessage<Network.AimingNotificationData>);
		
		_networkClient.RegisterHandler(Network.UnitStateData.MsgType, OnHandleMessage<Network.UnitStateData>);
		_networkClient.RegisterHandler(Network.UnitPlayWeaponSoundData.MsgType, OnHandleMessage<Network.UnitPlayWeaponSoundData>);
		_networkClient.RegisterHandler(Network.UnitRunOutData.MsgType, OnHandleMessage<Network.UnitRunOutData>);
		_networkClient.RegisterHandler(Network.UnitShowExplosionData.MsgType, OnHandleMessage<Network.UnitShowExplosionData>);
		_networkClient.RegisterHandler(Network.UnitShowLauncherEffectData.MsgType, OnHandleMessage<Network.UnitShowLauncherEffectData>);
		_networkClient.RegisterHandler(Network.UnitShowMuzzleData.MsgType, OnHandleMessage<Network.UnitShowMuzzleData>);
		_networkClient.RegisterHandler(Network.UnitShowStasisEffectData.MsgType, OnHandleMessage<Network.UnitShowStasisEffectData>);
		_networkClient.RegisterHandler(Network.UnitSpawnMedicFxData.MsgType, OnHandleMessage<Network.UnitSpawnMedicFxData>);
		_networkClient.RegisterHandler(Network.UnitShowPsiRayData.MsgType, OnHandleMessage<Network.UnitShowPsiRayData>);
		_networkClient.RegisterHandler(Network.FightConsumableData.MsgType, OnHandleMessage<Network.FightConsumableData>);
		
		_networkClient.RegisterHandler(Network.GrenadeShowAreaData.MsgType, OnHandleMessage<Network.GrenadeShowAreaData>);
		_networkClient.RegisterHandler(Network.GrenadeShowExplosionData.MsgType, OnHandleMessage<Network.GrenadeShowExplosionData>);
		_networkClient.RegisterHandler(Network.GrenadeFreezeTrailData.MsgType, OnHandleMessage<Network.GrenadeFreezeTrailData>);
		_networkClient.RegisterHandler(Network.SpawnData.MsgType, OnHandleMessage<Network.SpawnData>);
		_networkClient.RegisterHandler(Network.UnspawnData.MsgType, OnHandleMessage<Network.UnspawnData>);
		_networkClient.RegisterHandler(Network.BotSpawnData.MsgType, OnHandleMessage<Network.BotSpawnData>);
		
		// Both the Destructable id and the SyncStateData id are read as SyncStateData, so the
		// event name for either comes from that payload.
		_networkClient.RegisterHandler(Destructable.MsgType, OnHandleMessage<Network.SyncStateData>);
		_networkClient.RegisterHandler(Network.SyncStateData.MsgType, OnHandleMessage<Network.SyncStateData>);
		_networkClient.RegisterHandler(Network.BulletSpawnFxData.MsgType, OnHandleMessage<Network.BulletSpawnFxData>);
		_networkClient.RegisterHandler(Network.SelectActiveConsumableData.MsgType, OnHandleMessage<Network.SelectActiveConsumableData>);
		
		_networkClient.RegisterHandler(Network.AcceptMoveData.MsgType, OnHandleMessage<Network.AcceptMoveData>);
		_networkClient.RegisterHandler(Network.DeclineMoveData.MsgType, OnHandleMessage<Network.DeclineMoveData>);
		_networkClient.RegisterHandler(Network.ResetMoveData.MsgType, OnHandleMessage<Network.ResetMoveData>);
	}
	
	/// <summary>
	/// Publishes the payload under message.Data.EventName. Bus subscribers therefore match on the
	/// name carried by the data, not on the numeric message type.
	/// </summary>
	private void OnHandleMessage<T>(NetworkMessage netMsg) where T : BaseData, new()
	{
		var message = netMsg.ReadMessage<CustomMessage<T>>();
		
		// Drops a GameOverData that arrives after one has already been handled, so game-over
		// subscribers see it only once.
		if (netMsg.msgType == GameOverData.MsgType && _receivedGameOverData)
		{
			Debug.Log("Skip game over data");
		}
		else
		{
			CommandsStreams.Main.OnNext(message.Data.EventName, message.Data);
		}

		// The bytes read are the reader's position after deserializing minus the message's
		// StartPosition; a start of 4 and an end of 36 reports 32. This is reported even when a
		// game-over message was skipped.
		CommandsStreams.Main.OnNext("BattleFpsStat.EventNetworkInBytes", (int)(netMsg.reader.Position - message.StartPosition));
	}
	
	private void OnEnable()
	{
		_subscriptions = new Yarx.CompositeDisposable();
		_subscriptions.Add(CommandsStreams.Main.Subscribe<short, BaseData>(EVENT_SEND_MESSAGE, OnSendMessage));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<short, BaseData>(EVENT_SEND_UNRELIABLE_MESSAGE, OnSendUnreliableMessage));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<ServerData.ILocalGame, GameMode>(EVENT_LOCAL_GAME_OPEN, OnLocalGameOpen));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<string, string, GameMode, ConnectState>(EVENT_CONNECT_TO_GAME, OnConnectToGame));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<string, string, ConnectState>(EVENT_RECONNECT_TO_GAME, OnReconnectToGame));
		_subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_EXIT, OnExit));
		_subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_EXIT_WITHOUT_SPLASH, OnSimpleExit));
		// Errors arrive under the literal key "event.Error" rather than one of the constants
		// above.
		_subscriptions.Add(CommandsStreams.Main.Subscribe<ErrorData>("event.Error", OnError));
		_subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_RESET_NETWORK_CLIENT, OnResetNetworkClient));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GameOverData>(EVENT_GAME_OVER, OnGameOver));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GameOverData>(FIGHT_GAME_OVER, OnFightGameOver));
	}
	
	/// <summary>
	/// Only records that game over happened; it does not republish the data.
	/// </summary>
	private void OnGameOver(GameOverData data)
	{
		_receivedGameOverData = true;
	}

	/// <summary>
	/// The first call wins: it sets the flag and republishes the data under its own EventName.
	/// Later calls, or a call after EVENT_GAME_OVER was seen, return without doing anything.
	/// </summary>
	private void OnFightGameOver(GameOverData data)
	{
		if (_receivedGameOverData)
		{
			return;
		}

		_receivedGameOverData = true;
		
		CommandsStreams.Main.OnNext(data.EventName, data);
	}
	
	/// <summary>
	/// Unlike OnExit, this skips LoadBase, so there is no splash screen and no restart check, and
	/// it loads Base straight after Exit.
	/// </summary>
	private void OnSimpleExit()
	{
		Exit(OnLoaded);
	}

	private void OnDisable()
	{
		Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
	}

	/// <summary>
	/// Adapts the bus command to Send. Messages published with EVENT_SEND_MESSAGE reach the socket
	/// only while this component is enabled.
	/// </summary>
	private void OnSendMessage(short msgType, Network.BaseData data)
	{
		Send(msgType, data);
	}

	/// <summary>
	/// Same as OnSendMessage, but through SendUnreliable.
	/// </summary>
	private void OnSendUnreliableMessage(short msgType, Network.BaseData data)
	{
		SendUnreliable(msgType, data);
	}

	/// <summary>
	/// Enters local mode before announcing EVENT_CONNECT, so anything sent in response is routed
	/// onto CommandsStreams.Network. No ConnectData is sent for a local game.
	/// </summary>
	private void OnLocalGameOpen(ServerData.ILocalGame localGame, GameMode gameMode)
	{
		_isLocalGame = true;

		CommandsStreams.Main.OnNext(EVENT_CONNECT, gameMode);
	}

	/// <summary>
	/// The order is: reset the state manager, announce EVENT_CONNECT with the mode, then send
	/// ConnectData carrying the fight id, auth key and connect state.
	/// </summary>
	private void OnConnectToGame(string fightId, string authKey, GameMode mode, ConnectState connectState)
	{
		Debug.Log("FightStarted id: " + fightId);
		CommandsStreams.Main.OnNext("StateManager.reset");
		CommandsStreams.Main.OnNext(EVENT_CONNECT, mode);
		Send<BaseData>(ConnectData.MsgType, ConnectData.Create(fightId, authKey, connectState));
	}

	/// <summary>
	/// Unlike OnConnectToGame, this neither resets the state manager nor publishes EVENT_CONNECT.
	/// After sending ConnectData it resumes the handshake from the reported state.
	/// </summary>
	private void OnReconnectToGame(string fightId, string authKey, ConnectState connectState)
	{
		Debug.Log("FightStarted id: " + fightId);
		
		Send<BaseData>(ConnectData.MsgType, ConnectData.Create(fightId, authKey, connectState));
		
		Debug.Log("Reconnect state: " + connectState);

		// ReadyWaiting resends the asset-bundles-loaded notice, Play records the scene load time
		// and sends Ready, and any other state sends nothing further.
		if (connectState == ConnectState.ReadyWaiting)
		{
			// Goes out through the bus rather than calling Send directly, so it passes through
			// OnSendMessage and respects local mode.
			CommandsStreams.Main.OnNext<short, BaseData>(EVENT_SEND_MESSAGE, AssetBundlesLoadedData.MsgType, AssetBundlesLoadedData.Create(@"loaded"));
		}
		else if (connectState == ConnectState.Play)
		{
			ProxySceneLoader.Instance.SceneLoadedTime = Time.realtimeSinceStartup;
			CommandsStreams.Main.OnNext<short, BaseData>(EVENT_SEND_MESSAGE, ReadyData.MsgType, ReadyData.Create());
		}
	}

	/// <summary>
	/// Exits and then shows the fight-exit splash screen, which loads Base through OnLoaded.
	/// </summary>
	public void OnExit()
	{
		Exit(() => { LoadBase(OnLoaded); });
	}

	/// <summary>
	/// Logs the error code, exits, and then goes through the splash screen. When Base has loaded,
	/// OnLoadedWithErrorPopup shows the disconnect popup.
	/// </summary>
	private void OnError(ErrorData data)
	{
		Debug.LogError("An error with the code " + data.Code + " was occurred");

		Exit(() => { LoadBase(OnLoadedWithErrorPopup); });
	}

	private void OnResetNetworkClient()
	{
		SetNetworkClient();
	}
	
	/// <summary>
	/// ExitData is sent while _isLocalGame still has its old value, so a local game's exit goes
	/// onto CommandsStreams.Network and a network game's exit goes to the server. The flag is
	/// cleared only after EVENT_LOCAL_GAME_CLOSE and before the callback.
	/// </summary>
	private void Exit(System.Action onExit)
	{
		CommandsStreams.Main.OnNext(@"SoundManager.FadeAllOut");
		CommandsStreams.Main.OnNext(EVENT_CLOSE_GAME);
		Send<BaseData>(ExitData.MsgType, ExitData.Create());
		CommandsStreams.Network.OnNext(EVENT_LOCAL_GAME_CLOSE);
		
		_isLocalGame = false;

		onExit.SafeInvoke();
	}

	/// <summary>
	/// When a restart is required it returns without calling onLoaded, so neither the splash screen
	/// nor the Base scene is loaded from here.
	/// </summary>
	private void LoadBase(System.Action onLoaded)
	{
		// В некоторых случаях нужно перезагружать игру при выходе из сражения
		if (ServerSide.RestartGameController.ShouldRestartOnExitFight())
			return;
		
		var userInfo = ServerSide.UserInfo.GetUserInfo();
		var context = userInfo.CachedSplashScreenContext;
		// The cached splash context from the user info is reused with its screen type set to
		// FightExit. onLoaded is wrapped in a SplashScreen.OnLoadCommand so that it runs from the
		// splash screen.
		context.ScreenType = ScreenType.FightExit;

		var splashScreenContext = Assets.Scripts.Common.Utils.WrapToContext(
			context.Create(new SplashScreen.OnLoadCommand(onLoaded)));

		CommandsStreams.Main.OnNext("UIManager.openScreenWithContext", context.ScreenType, true, splashScreenContext);
	}

	private void OnLoaded()
	{
		ProxySceneLoader.Instance.LoadScene(@"Base", null);
	}
	
	/// <summary>
	/// Passes OnClientDisconnect as the LoadScene callback, so the popup comes after the Base scene
	/// load instead of the plain OnLoaded path.
	/// </summary>
	private void OnLoadedWithErrorPopup()
	{
		ProxySceneLoader.Instance.LoadScene(@"Base", OnClientDisconnect);
	}

	private void OnClientDisconnect()
	{
		// Runs the popup coroutine on DoOnMainThread.Instance rather than on this component.
		DoOnMainThread.Instance.StartCoroutine(Network.Server.ShowDisconnnectPopup());
	}
	
	/// <summary>
	/// In local mode the data is published on CommandsStreams.Network and nothing touches the
	/// socket. Otherwise it is sent only while the client exists and is connected, and is dropped
	/// silently if not. The sent size is reported as outgoing bytes.
	/// </summary>
	private void Send<T>(short messageType, T data) where T : Network.BaseData, new()
	{
		if (_isLocalGame)
		{
			CommandsStreams.Network.OnNext(EVENT_SEND_MESSAGE, messageType, data);
			return;
		}
		
		if (_networkClient != null && _networkClient.isConnected)
		{
			var message = new CustomMessage<T>(data);
			_networkClient.Send(messageType, message);

			CommandsStreams.Main.OnNext("BattleFpsStat.EventNetworkOutBytes", message.Size);
		}
	}

	/// <summary>
	/// Same routing as Send, but uses the unreliable channel. In local mode it publishes the same
	/// EVENT_SEND_MESSAGE, so a local game cannot tell reliable sends from unreliable ones.
	/// </summary>
	private void SendUnreliable<T>(short messageType, T data) where T : Network.BaseData, new()
	{
		if (_isLocalGame)
		{
			CommandsStreams.Network.OnNext(EVENT_SEND_MESSAGE, messageType, data);
			return;
		}

		if (_networkClient != null && _networkClient.isConnected)
		{
			var message = new CustomMessage<T>(data);
			_networkClient.SendUnreliable(messageType, message);

			CommandsStreams.Main.OnNext("BattleFpsStat.EventNetworkOutBytes", message.Size);
		}
	}
}
