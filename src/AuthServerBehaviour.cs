/*
 * Runs the game client's connection to the auth server inside Unity and serves it to the rest of
 * the game through named requests on CommandsStreams.Main. Each request carries a callback, which
 * is answered at once or queued until the data exists. Awake registers the handlers and Start
 * shows the splash screen and waits for the OpenUDID; DelayedInit then creates the storage loader
 * and the server, waits for storage and hands it to the server and to queued callers. When the
 * server reports user info, queued user-info callers are answered and the assets loader is made,
 * and Update ticks both every frame. Pause, focus and scene changes drive the foreground flag,
 * pinging and reconnects, OnDestroy tears everything down, and on a standalone server Awake and
 * Start do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Common;
using ResourceManagment;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI;
using UI.Screens.SplashScreen;
using Tools.MRGS;
using UnityEngine;
using UnityEngine.SceneManagement;
using Yarx;
using Yarx.Subjects;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Scene = UnityEngine.SceneManagement.Scene;

public class AuthServerBehaviour : MonoBehaviour
{
	/// <summary>
	/// Event names for CommandsStreams.Main; the getter events expect an Action payload that this
	/// behaviour calls back with the value.
	/// </summary>
	public const string EVENT_STORAGE_PVP_LIST = "AuthServerBehaviour.storagePvpList";
	public const string EVENT_STORAGE_RAID_LIST = "AuthServerBehaviour.storageRaidList";
	public const string EVENT_GET_STORAGE_AND_SERVER = "AuthServerBehaviour.getStorageAndServer";
	public const string EVENT_GET_USER_INFO = "AuthServerBehaviour.getUserInfo";
	public const string EVENT_GET_TIME_MANAGER = "AuthServerBehaviour.getTimeManager";
	public const string EVENT_GET_SERVER = "AuthServerBehaviour.getServer";
	public const string EVENT_GET_CONNECTION_SCREENS_CONTROLLER = "AuthServerBehaviour.eventGetConnectionScreensController";
	public const string EVENT_RETRY_INIT = "AuthServerBehaviour.retryInit";
	public const string EVENT_SEND_COMMAND = "AuthServerBehaviour.sendCommand";
	public const string EVENT_SEND_COMMAND_SYNC = "AuthServerBehaviour.sendCommandSync";
	public const string EVENT_APPLICATION_PAUSE = "AuthServerBehaviour.applicationPause";
	public const string EVENT_APPLICATION_FOCUS = "AuthServerBehaviour.applicationFocus";
	/// <summary>
	/// Shares its string with EVENT_APPLICATION_FOCUS, so a bool published under either name
	/// reaches EnableReconnectOnFocus.
	/// </summary>
	public const string EVENT_ENABLE_RECONNECT_ON_FOCUS = "AuthServerBehaviour.applicationFocus";
	public const string EVENT_ON_GET_FOREGROUND = "AuthServerBehaviour.EventOnGetForegroundState";

	/// <summary>
	/// Holds the current server, null until CreateServer publishes one; OnGetServer hands out the
	/// behaviour itself so callers can watch for it.
	/// </summary>
	private UnityBehavior<AuthServer> _server = new UnityBehavior<AuthServer>(null);
	private readonly ConnectionScreensController _connectionScreensController = new ConnectionScreensController();
	/// <summary>
	/// Callers that asked for storage before it loaded; OnStorageLoaded calls them in the order
	/// they were added and then clears the list.
	/// </summary>
	private readonly List<Action<Storage, AuthServer>> _getStorageActions = new List<Action<Storage, AuthServer>>();
	/// <summary>
	/// Callers that asked for user info before it arrived; OnUserInfoReceived answers and clears
	/// them.
	/// </summary>
	private readonly List<Action<UserInfo>> _getUserInfoActions = new List<Action<UserInfo>>();
	/// <summary>
	/// True while the app is not paused; starts false and is set from OnApplicationPause.
	/// </summary>
	private readonly UnityBehavior<bool> Foreground = new UnityBehavior<bool>(false);

	private MrgsServiceController _mrgsServiceController;
	private CompositeDisposable _subscriptions;
	private StorageLoadStateController _storageLoadStateController;
	private AssetsLoader _assetsLoader;
	/// <summary>
	/// Set through EVENT_APPLICATION_FOCUS; when false, resuming from pause does not reconnect.
	/// </summary>
	private bool _canReconnectOnApplicationFocus = true;

	/// <summary>
	/// Works only because the handler runs during OnNext, so the callback stores the behaviour in
	/// result before the method returns; if nothing has subscribed, result stays null.
	/// </summary>
	public static UnityBehavior<AuthServer> GetAuthServer()
	{
		var result = default(UnityBehavior<AuthServer>);
		CommandsStreams.Main.OnNext(EVENT_GET_SERVER, new Action<UnityBehavior<AuthServer>>((behavior) => { result = behavior; }));
		return result;
	}

	/// <summary>
	/// Same synchronous round trip as GetAuthServer; the result is null when nothing answers.
	/// </summary>
	public static ConnectionScreensController GetConnectionScreensController()
	{
		var result = default(ConnectionScreensController);
		CommandsStreams.Main.OnNext(EVENT_GET_CONNECTION_SCREENS_CONTROLLER, new Action<ConnectionScreensController>((controller) => { result = controller; }));
		return result;
	}

	void Awake()
	{
		// Returning here registers no request handlers, so no EVENT_ request is answered on a
		// standalone server.
		if (Network.Server.IsStandaloneServer())
		{
			return;
		}

		ConsoleManager.SampleTime("Auth server awake");

		SceneManager.activeSceneChanged += OnActiveSceneChanged;

		// All subscriptions are kept together so OnDestroy can dispose them at once; CreateServer
		// later adds the user-info subscription to the same set.
		_subscriptions = new CompositeDisposable
		{
			CommandsStreams.Main.Subscribe<Action<Storage, AuthServer>>(
				EVENT_GET_STORAGE_AND_SERVER, OnGetStorageAndServer),
			CommandsStreams.Main.Subscribe<Action<UnityBehavior<AuthServer>>>(
				EVENT_GET_SERVER, OnGetServer),
			CommandsStreams.Main.Subscribe<Action<UserInfo>>(
				EVENT_GET_USER_INFO, OnGetUserInfo),
			CommandsStreams.Main.Subscribe<Action<TimeManager>>(
				EVENT_GET_TIME_MANAGER, OnGetTimeManager),
			CommandsStreams.Main.Subscribe<Action<ConnectionScreensController>>(
				EVENT_GET_CONNECTION_SCREENS_CONTROLLER, OnGetConnectionsScreenController),
			CommandsStreams.Main.Subscribe<ServerSide.Commands.GameCommandBase>(
				EVENT_SEND_COMMAND, OnSendCommand),
			CommandsStreams.Main.Subscribe<ServerSide.Commands.GameCommandBase>(
				EVENT_SEND_COMMAND_SYNC, OnSendCommandSync),
			CommandsStreams.Main.Subscribe(
				EVENT_RETRY_INIT, OnRetryInit),
			CommandsStreams.Main.Subscribe<bool>(
				EVENT_APPLICATION_FOCUS, EnableReconnectOnFocus),
			CommandsStreams.Main.Subscribe<Action<UnityBehavior<bool>>>(
				EVENT_ON_GET_FOREGROUND, OnEventOnGetForegroundState)
		};
	}

	/// <summary>
	/// Passes the live Foreground behaviour rather than its value, so the caller can read it or
	/// watch it.
	/// </summary>
	private void OnEventOnGetForegroundState(Action<UnityBehavior<bool>> callback)
	{
		callback(Foreground);
	}

	void Start()
	{
		if (Network.Server.IsStandaloneServer())
		{
			return;
		}

		ConsoleManager.SampleTime("Auth server start");

		// The log capture asks this behaviour for the user info and saves on the collapse events;
		// it lives as long as this behaviour.
		Tools.Logger.LogManagerProvider.GetManager();

		UIManager.OpenScreen(ScreenType.SplashScreen, Utils.WrapToContext(true), true);

		// Server creation waits for the OpenUDID from the MRGS controller; AuthServer.OpenUDID is
		// set before DelayedInit starts, so it is in place when CreateServer runs.
		if (_server.CurrentValue == null)
		{
            if (_mrgsServiceController == null)
            {
                _mrgsServiceController = new MrgsServiceController();
            }

			_mrgsServiceController.WhenOpenUdidReceived().Then(udid =>
			{
				AuthServer.OpenUDID = udid;
				StartCoroutine(DelayedInit());
			});
		}
	}

	private void EnableReconnectOnFocus(Boolean value)
	{
		_canReconnectOnApplicationFocus = value;
	}

	/// <summary>
	/// Does nothing once storage is loaded and a server exists; otherwise it reruns DelayedInit,
	/// which reuses any existing storage controller and server.
	/// </summary>
	private void OnRetryInit()
	{
		if (_storageLoadStateController.IsLoaded && _server.CurrentValue != null)
		{
			return;
		}

		StartCoroutine(DelayedInit());
	}

	private void OnActiveSceneChanged(Scene oldScene, Scene newScene)
	{
		StartCoroutine(NotificateAboutChangingScene(oldScene, newScene));
	}

	private IEnumerator NotificateAboutChangingScene(Scene oldScene, Scene newScene)
	{
		// True only when arriving in the scene named "Base" from a scene that is not a base scene;
		// the cached splash context is then reopened over the load.
		var isSwitchOnBaseScene = newScene.name == "Base" && !Network.Server.IsBaseScene(oldScene.name);
		if (isSwitchOnBaseScene)
		{
			var userInfo = UserInfo.GetUserInfo();
			var context = userInfo.CachedSplashScreenContext;
			UIManager.OpenScreen(context.ScreenType, 
				context.Create(true)
					.Concat(1f)
					.Concat(1), 
				false);
		}

		// A scene can change before DelayedInit has created the server, so the coroutine waits
		// frame by frame until one exists.
		while (_server.CurrentValue == null)
		{
			yield return null;
		}

		// Pinging is on while a base scene is active and off in every other scene.
		_server.CurrentValue.IsPingEnabled = Network.Server.IsBaseScene(newScene.name);

		if (isSwitchOnBaseScene)
		{
			_connectionScreensController.OnBaseSceneLoaded();
		}
	}

	/// <summary>
	/// Leaves the callback uncalled when there is no server or no user info yet, so the caller
	/// keeps its own default.
	/// </summary>
	private void OnGetTimeManager(Action<TimeManager> action)
	{
		var userInfo = _server.CurrentValue?.UserInfo.CurrentValue;
		if (userInfo == null)
		{
			return;
		}

		action(_server.CurrentValue.UserInfo.CurrentValue.TimeManager);
	}

	private void OnGetConnectionsScreenController(Action<ConnectionScreensController> action)
	{
		action(_connectionScreensController);
	}

	/// <summary>
	/// Creates the storage controller and the server, waits for storage and delivers it; the first
	/// yield puts the work off by one frame.
	/// </summary>
	private IEnumerator DelayedInit()
	{
		yield return null;

		Utils.SampleTime("Start storage loading (mrgs uid)");

		// True only on the first run; a retry keeps the existing controller and skips
		// OnStorageLoaded, so storage reaches the server and queued callers once.
		var shouldInitStorage = _storageLoadStateController == null;

		if (shouldInitStorage)
		{
			_storageLoadStateController = new StorageLoadStateController();
		}

		// Returns at once when a server already exists, so a retry does not create a second one.
		CreateServer();

		while (!_storageLoadStateController.IsLoaded)
		{
			yield return null;
		}

		if (shouldInitStorage)
		{
			OnStorageLoaded(_storageLoadStateController.Storage);
		}

		Utils.SampleTime("Storage was loaded");
	}

	/// <summary>
	/// Returns true when read-external-storage is granted, closing the permissions screen if it is
	/// on top. While that screen is on top it returns false without asking again; otherwise it
	/// requests the permission, checks once more and, if still denied, opens the screen with a quit
	/// action and an open-settings action, in that order.
	/// </summary>
	public static bool ApplicationPermissionsGranted()
	{
		if (AndroidUtils.RuntimePermissionGranted(AndroidUtils.PERMISSION_READ_EXTERNAL_STORAGE))
		{
			if (UIManager.GetTopScreen() == ScreenType.ApplicationPermissions)
			{
				UIManager.CloseScreen(ScreenType.ApplicationPermissions);
			}

			return true;
		}

		if (UIManager.GetTopScreen() == ScreenType.ApplicationPermissions)
		{
			return false;
		}

		AndroidUtils.RequestPermission(AndroidUtils.PERMISSION_READ_EXTERNAL_STORAGE);

		if (AndroidUtils.RuntimePermissionGranted(AndroidUtils.PERMISSION_READ_EXTERNAL_STORAGE))
		{
			return true;
		}

		var actionsList = new List<Action>();

		actionsList.Add(Application.Quit);
		actionsList.Add(AndroidUtils.OpenSettingsForPermissions);

		UIManager.OpenScreen(ScreenType.ApplicationPermissions, Utils.WrapToContext(actionsList), false);
		return false;
	}

	/// <summary>
	/// Prepares special content before the server sees the storage, then answers queued callers
	/// with the same storage and the server; it relies on DelayedInit having run CreateServer
	/// first.
	/// </summary>
	private void OnStorageLoaded(Storage storage)
	{
		storage.PrepareSpecialContent();

		_server.CurrentValue.OnStorageLoaded(storage);

		foreach (var action in _getStorageActions)
		{
			action(_storageLoadStateController.Storage, _server.CurrentValue);
		}

		_getStorageActions.Clear();
	}

	private void CreateServer()
	{
		if (_server.CurrentValue != null)
		{
			return;
		}

		// Handlers and the connection screens are attached before Connect, and the server is
		// published to _server only after Connect, so watchers of GetAuthServer get a server that
		// has already been asked to connect.
		var server = new AuthServer();
		server.OnConnect += OnConnect;
		server.OnDisconnect += OnDisconnect;
		_connectionScreensController.Initialize(server);

		server.Connect(null, null);

		_server.OnNext(server);
		_subscriptions.Add(_server.CurrentValue.UserInfoReceived.Subscribe(OnUserInfoReceived));
	}

	/// <summary>
	/// Ignores false. On true it links MRGS to the server, answers and clears queued user-info
	/// callers, and creates the assets loader once for AuthServer.DomainName.
	/// </summary>
	private void OnUserInfoReceived(bool received)
	{
		if (!received)
		{
			return;
		}

		_mrgsServiceController?.Subscribe(_server.CurrentValue);

		_getUserInfoActions.ForEach(action =>
		{
			action(_server.CurrentValue.UserInfo.CurrentValue);
		});
		_getUserInfoActions.Clear();

		if (_assetsLoader == null)
		{
			_assetsLoader = new AssetsLoader(AuthServer.DomainName);
		}
	}

	void OnDestroy()
	{
		// The log capture's last save asks this behaviour for the time while its server is still there; a restart
		// has already reset the channels, so it is answered on the new one too.
		using (CommandsStreams.Main.Subscribe<Action<TimeManager>>(EVENT_GET_TIME_MANAGER, OnGetTimeManager))
		{
			Tools.Logger.LogManagerProvider.Dispose();
		}
		SceneManager.activeSceneChanged -= OnActiveSceneChanged;

		// Unhooks the handlers added in CreateServer, then closes and disposes the server.
		if (_server.CurrentValue != null)
		{
			_server.CurrentValue.OnConnect -= OnConnect;
			_server.CurrentValue.OnDisconnect -= OnDisconnect;
			_server.CurrentValue.Close();
			_server.CurrentValue.Dispose();
		}

		_connectionScreensController.Dispose();
		_getStorageActions.Clear();
		_getUserInfoActions.Clear();

		Utils.DisposeAndSetNull(ref _server);
		Utils.DisposeAndSetNull(ref _storageLoadStateController);
		Utils.DisposeAndSetNull(ref _subscriptions);
		Utils.DisposeAndSetNull(ref _mrgsServiceController);
		Utils.DisposeAndSetNull(ref _assetsLoader);
	}

	void OnConnect()
	{
		Debug.LogWarning("Player was connected");
	}

	void OnDisconnect()
	{
		Debug.LogWarning("Player was disconnected");
	}

	/// <summary>
	/// Assumes a server exists; the second argument to Handle is false here and true for
	/// EVENT_SEND_COMMAND_SYNC.
	/// </summary>
	void OnSendCommand(ServerSide.Commands.GameCommandBase command)
	{
		_server.CurrentValue.Handle(command, false);
	}

	void OnSendCommandSync(ServerSide.Commands.GameCommandBase command)
	{
		_server.CurrentValue.Handle(command, true);
	}

	/// <summary>
	/// Answers at once when storage is loaded; otherwise queues the callback for OnStorageLoaded,
	/// even before DelayedInit has created the controller.
	/// </summary>
	void OnGetStorageAndServer(Action<Storage, AuthServer> action)
	{
		if (_storageLoadStateController != null && _storageLoadStateController.IsLoaded)
		{
			action(_storageLoadStateController.Storage, _server.CurrentValue);
		}
		else
		{
			_getStorageActions.Add(action);
		}
	}

	void OnGetServer(Action<UnityBehavior<AuthServer>> action)
	{
		action(_server);
	}

	/// <summary>
	/// Answers at once when the server has reported user info; otherwise queues the callback for
	/// OnUserInfoReceived.
	/// </summary>
	void OnGetUserInfo(Action<UserInfo> action)
	{
		if (_server.CurrentValue != null && _server.CurrentValue.UserInfoReceived.CurrentValue)
		{
			action(_server.CurrentValue.UserInfo.CurrentValue);
		}
		else
		{
			_getUserInfoActions.Add(action);
		}
	}

	void Update()
	{
		if (_server.CurrentValue != null)
		{
			_server.CurrentValue.Update();
		}

		if (_assetsLoader != null)
		{
			_assetsLoader.Update();
		}
	}

	/// <summary>
	/// Foreground and the EVENT_APPLICATION_PAUSE broadcast follow every pause and resume; a
	/// reconnect is tried only on resume, with a server present and reconnect on focus enabled.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		Foreground.OnNext(!pause);
		CommandsStreams.Main.OnNext(EVENT_APPLICATION_PAUSE, pause);

        if (_mrgsServiceController != null)
        {
            _mrgsServiceController.OnApplicationPause(pause);
        }

		if (pause || _server.CurrentValue == null || !_canReconnectOnApplicationFocus)
		{
            return;
		}

        Reconnect();
	}

	/// <summary>
	/// Reconnects only when the active scene is a base scene; in any other scene resuming leaves
	/// the connection alone.
	/// </summary>
	private void Reconnect()
	{
		if (Network.Server.IsBaseScene(SceneManager.GetActiveScene().name))
		{
			Debug.Log("Reconnect On Pause");
			_server.CurrentValue.Reconnect();
		}
	}

	/// <summary>
	/// Returns false when nothing answers EVENT_ON_GET_FOREGROUND, as on a standalone server.
	/// </summary>
	public static Boolean IsForeground()
	{
		var foreground = false;
		CommandsStreams.Main.OnNext(EVENT_ON_GET_FOREGROUND, new Action<UnityBehavior<bool>>((value) => { foreground = value.CurrentValue; }));

		return foreground;
	}
}
