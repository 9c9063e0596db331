/*
 * Debug overlay that shows FPS, frame time, a fight timer, state delay, the server domain, and the
 * app version with the user id. It activates or deactivates its own GameObject from three
 * settings. The setting subscriptions are made once in Awake, while the HUD and game-over
 * subscriptions and the server request are made again each time the object is enabled. Update
 * refreshes every label each frame.
 */
using Assets.Scripts.Common;
using Network;
using ServerData;
using ServerSide;
using ServerSide.Time;
using Tools.PerformanceStats;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Extentions;
using static Network.HudStateData;

namespace UI
{
	public class DebugInfo : MonoBehaviour
	{
		[SerializeField] private Text _fps;
		[SerializeField] private Text _time;
		[SerializeField] private Text _stateDelay;
		[SerializeField] private Text _server;
		[SerializeField] private Text _version;
	
		/// <summary>
		/// Null outside a fight. It is set to 0 when the HUD enters the Game state and cleared on
		/// game over.
		/// </summary>
		private float? _fightTimer;
		private AverageFPS _averageFpsCalculator;

		private float _frameCount;
		private float _dt;
		/// <summary>
		/// A rate of 4 makes each FPS sampling window 0.25 seconds long.
		/// </summary>
		private float _updateRate = 4f; // 4 updates per sec
		private float _oldFps;

		private AuthServer _authServer;
		private bool _isDebugMode;
	
		private void Awake()
		{
			this.WhileAlive(ConsoleManager.GuiDebugInfoEnabled.Subscribe(OnGuiEnabledChanged));
			this.WhileAlive(ConsoleManager.VideoModeEnabled.Subscribe(OnVideoModeEnabled));
			// Requests user info through a callback, and the debug mode subscription is installed
			// only when that callback arrives.
			CommandsStreams.Main.OnNext<System.Action<UserInfo>>("AuthServerBehaviour.getUserInfo", OnGetUserInfo);
		}

		private void OnGetUserInfo(UserInfo userInfo)
		{
			this.WhileAlive(userInfo.DebugMode.Subscribe(OnDebugModeChanged));
		}
		
		private void OnDebugModeChanged(bool debugEnabled)
		{
			_isDebugMode = debugEnabled;
			SwitchShow();
		}
	
		private void OnEnable()
		{
			this.WhileEnabled(CommandsStreams.Main.Subscribe<GameOverData>("Connector.gameOver", _ => _fightTimer = null));
			this.WhileEnabled(CommandsStreams.Main.Subscribe<HudStateData>("Connector.hudStateChanged", OnHudStateChange));
			CommandsStreams.Main.OnNext<System.Action<Storage, AuthServer>>("AuthServerBehaviour.getStorageAndServer", (storage, server) => { SetAuthServer(server); });
			UpdateServerName();

			_averageFpsCalculator = new AverageFPS();
		}

		
		private void OnGuiEnabledChanged(bool isEnabled)
		{
			SwitchShow();
		}

		private void OnVideoModeEnabled(bool isEnabled)
		{
			SwitchShow();
		}
		

		private void SwitchShow()
		{
			// The overlay is visible only when debug mode is on, GUI debug info is on, and video
			// mode is off. Deactivating the object also triggers OnDisable.
			bool isEnabled = _isDebugMode && ConsoleManager.GuiDebugInfoEnabled.CurrentValue && !ConsoleManager.VideoModeEnabled.CurrentValue;
			if (gameObject.activeSelf != isEnabled)
			{
				Utils.Log(Utils.AddParam("Switching debug info", "on", isEnabled).AddParam("is debug", _isDebugMode).AddParam("gui", ConsoleManager.GuiDebugInfoEnabled.CurrentValue).AddParam("video mode", ConsoleManager.VideoModeEnabled.CurrentValue));
			}
			gameObject.SetActive(isEnabled);
		}
		
		private void UpdateServerName()
		{
			string id = AuthServer.DomainName;
			_server.text = id;
		}
		
		private void Update()
		{
			UpdateOldFps();
			UpdateAverageFps();
			UpdateFightTimer();
			UpdateStateDelay();
			UpdateAppAndUidInfo();
		}

		private void UpdateAverageFps()
		{
			var averageFps = _averageFpsCalculator.UpdateAvgFps(Time.unscaledDeltaTime);
			// Converts the sampled frames per second into milliseconds per frame: 50 gives 20 ms,
			// and 0 before the first sample gives 0.
			var realFps = _oldFps > 0 ? (1000 / _oldFps) : 0;
			_fps.text = Utils.F("FPS: {0:F1} | {1:00.00}ms", AverageFPS.RoundedVal(averageFps), realFps);
		}

		private void UpdateStateDelay()
		{
			_stateDelay.text = Utils.F("StateDelay: {0}", StateManager.Delay);
		}
		
		private void UpdateFightTimer()
		{
			// The timer advances with GameTime.DeltaTime, and the label is blank whenever no fight
			// is running.
			if (_fightTimer != null && _fightTimer >= 0)
			{
				_fightTimer += GameTime.DeltaTime;
				_time.text = Utils.F("{0:F2}", _fightTimer);
			}
			else
			{
				_time.text = string.Empty;
			}
		}

		private void UpdateOldFps()
		{
			_frameCount += 1;
			_dt += GameTime.DeltaTime;
            
			// Three frames of 0.1 s give _dt 0.3, which exceeds 0.25, so _oldFps becomes 3 / 0.3 =
			// 10 and 0.05 s carries into the next window.
			if (_dt > 1.0f / _updateRate)
			{
				_oldFps = _frameCount / _dt;
				_frameCount = 0;
				_dt -= 1.0f / _updateRate;
			}
		}

		private void OnHudStateChange(HudStateData data)
		{
			if (data.State == HudState.Game)
				_fightTimer = 0;
		}
	
		private void SetAuthServer(AuthServer authServer)
		{
			_authServer = authServer;
		}
	
		private void UpdateAppAndUidInfo()
		{
			// Stays unchanged until the storage-and-server callback from OnEnable has supplied a
			// server.
			if (_authServer != null)
			{
				_version.text = Utils.F("{0} UID: {1}", Application.version, GetUid(_authServer));
			}
		}

		private static string GetUid(AuthServer authServer)
		{
			return authServer?.Uid ?? "Unknown";
		}

		private void OnDisable()
		{
			// Dropped on disable and created again in OnEnable, so the average restarts each time
			// the overlay is shown.
			_averageFpsCalculator = null;
		}
	}
}
