/*
 * Collects per-fight performance numbers: FPS in fixed windows (min, max, running average and time
 * spent in FPS bands), ping bands and average, network bytes, and allocated memory at start and
 * end. Measurement begins on a non-PvP start-game event or when the HUD enters the Game state,
 * whichever comes first. At game over the numbers are sent as a StatFightCommand for non-PvP
 * fights and then reset. Other code can publish EVENT_FILL_FPS_STATS_DATA with a dictionary to
 * have the current numbers written into it.
 */
using Assets.Scripts.Common;
using Common;
using Network;
using ServerSide.Commands;
using System.Collections.Generic;
using UnityEngine;
using Yarx;
using ServerSide;

namespace Tools.PerformanceStats
{
	public class BattleFpsStat : MonoBehaviour
	{
		public const string EVENT_FILL_FPS_STATS_DATA = "BattleFpsStat.EventFillFpsStatData";
		public const string EVENT_NETWORK_IN_BYTES = "BattleFpsStat.EventNetworkInBytes";
		public const string EVENT_NETWORK_OUT_BYTES = "BattleFpsStat.EventNetworkOutBytes";
		public const string EVENT_NETWORK_PING = "BattleFpsStat.EventNetworkPing";

		/// <summary>
		/// Length of one FPS sampling window in unscaled seconds.
		/// </summary>
		[Range(0.01f, 1)]
		[SerializeField]
		private float _updateInterval = 0.25f;

		private CompositeDisposable _subscriptions;

		private bool _isMeasuringFps;

		private int _sceneId;

		/// <summary>
		/// Seconds of measured time spent below 20 FPS, from 20 to below 25, and at 25 or more.
		/// </summary>
		private float _fpsLess20;
		private float _fpsFrom20To25;
		private float _fpsGreater25;

		private int _networkInBytes;
		private int _networkOutBytes;

		private float _minFps = float.MaxValue;
		private float _maxFps = float.MinValue;
		private float _averageFps;
		private float _duration;

		private int _updatesCount;
		private int _framesCount;
		private float _timer;

		private int _bytesSent;
		private int _bytesReceived;
		private float _currentPing;
		private float _averagePing;

		/// <summary>
		/// Seconds of measured time whose ping sample fell below 0.1, from 0.1 to below 0.5, and at
		/// 0.5 or more.
		/// </summary>
		private float _pingLess100;
		private float _ping101_500;
		private float _pingGreater500;

		/// <summary>
		/// Allocated memory in MiB when measurement began.
		/// </summary>
		private int _usedMemory;


		private void OnEnable()
		{
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<AcceptData>("Connector.contentLoad", OnContentLoad),
				CommandsStreams.Main.Subscribe<HudStateData>("Connector.hudStateChanged", OnHudStateChanged),
				CommandsStreams.Main.Subscribe<StartGameData>("Connector.startGame", OnStartGame),
				CommandsStreams.Main.Subscribe<GameOverData>("Connector.gameOver", OnGameOver),
				CommandsStreams.Main.Subscribe<Dictionary<string, object>>(EVENT_FILL_FPS_STATS_DATA, FillFpsStatsData),
				CommandsStreams.Main.Subscribe<int>(EVENT_NETWORK_IN_BYTES, OnNetworkInBytes),
				CommandsStreams.Main.Subscribe<int>(EVENT_NETWORK_OUT_BYTES, OnNetworkOutBytes),
				CommandsStreams.Main.Subscribe<float>(EVENT_NETWORK_PING, OnNetworkPing),
			};
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void Update()
		{
			if(!_isMeasuringFps)
				return;

			_framesCount++;
			_timer += Time.unscaledDeltaTime;

			// The window closes on the first frame where the accumulated time exceeds the
			// interval.
			if(_timer > _updateInterval)
				UpdateFps(_updateInterval);
		}

		private void UpdateFps(float timePassed)
		{
			if(_framesCount == 0)
				return;

			_updatesCount++;
			_duration += timePassed;

			// FPS uses the full accumulated _timer, while the duration and bands get timePassed.
			// For example, 16 frames over 0.27 s with a 0.25 interval give about 59.3 FPS, add
			// 0.25 to the duration and leave 0.02 in _timer.
			float currentFps = _framesCount / _timer;
			_minFps = Mathf.Min(_minFps, currentFps);
			_maxFps = Mathf.Max(_maxFps, currentFps);
			// Running mean over windows: readings 30 then 20 give 30, then 30 + (20 - 30) / 2 =
			// 25. Ping is averaged the same way from the last sample seen.
			_averageFps += (currentFps - _averageFps) / _updatesCount;

			_averagePing += (_currentPing - _averagePing) / _updatesCount;

			if(currentFps < 20)
				_fpsLess20 += timePassed;
			else if(currentFps < 25)
				_fpsFrom20To25 += timePassed;
			else
				_fpsGreater25 += timePassed;

			if(_currentPing < 0.1f)
				_pingLess100 += timePassed;
			else if(_currentPing < 0.5f)
				_ping101_500 += timePassed;
			else
				_pingGreater500 += timePassed;

			_framesCount = 0;
			_timer -= timePassed;
		}

		private void OnContentLoad(AcceptData acceptData)
		{
			ServerData.Scene scene = ServerData.Storage.GetStorage().Scenes.FindValue(item => item.Name == acceptData.SceneName);
			_sceneId = scene != null ? scene.Id : -1;
		}

		private void OnStartGame(StartGameData startGameData)
		{
			if(!_isMeasuringFps && startGameData.GameMode != GameMode.Pvp)
			{
				_isMeasuringFps = true;
				_usedMemory = GetAllocatedMemory();
			}
		}

		private void OnHudStateChanged(HudStateData hudStateData)
		{
			if(!_isMeasuringFps && hudStateData.State == HudStateData.HudState.Game)
			{
				_isMeasuringFps = true;
				_usedMemory = GetAllocatedMemory();
			}
		}

		private void OnGameOver(GameOverData gameOverData)
		{
			// Without a measured window nothing is sent, and the fields reset below keep their
			// values.
			if(_updatesCount == 0 || !_isMeasuringFps)
				return;

			_isMeasuringFps = false;

			if(gameOverData.Mode != GameMode.Pvp)
			{
				ServerData.ILocalGame localGame = null;
				// localGame is filled only if a subscriber invokes the callback during OnNext;
				// otherwise it stays null.
				CommandsStreams.Main.OnNext<System.Action<ServerData.ILocalGame>>("Server.getLocalMission", game => localGame = game);
				Dictionary<string, object> data = new Dictionary<string, object>
				{
					{ "fightType",StartedFightCommand.GetFightType(gameOverData.Mode, localGame) },
					{ "fightId", UserInfo.GetUserInfo().FightInfo.FightId.CurrentValue },
				};

				FillFpsStatsData(data);

				StatFightCommand command = new StatFightCommand(data)
				{
					OnSuccess = response => { },
					OnError = Debug.LogError,
				};

				CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
			}

			// The next fight is measured from zero.
			_fpsLess20 = _fpsFrom20To25 = _fpsGreater25 = 0;
			_minFps = float.MaxValue;
			_maxFps = float.MinValue;
			_averageFps = _duration = _timer = 0;
			_updatesCount = _framesCount = 0;
			_bytesSent = _bytesReceived = 0;
			_averagePing = _pingLess100 = _ping101_500 = _pingGreater500 = 0;
		}

		private void FillFpsStatsData(Dictionary<string, object> data)
		{
			// Folds the unfinished window in with its actual length, leaving _timer at 0; nothing
			// changes if no frames were counted.
			UpdateFps(_timer);

			if(_updatesCount == 0)
				return;

			data["device"] = global::MRGS.MRGSDevice.getInstance().GetModel();
			data["sceneId"] = _sceneId;
			data["gameSessionDuration"] = _duration;
			data["fpsMax"] = _maxFps;
			data["fpsMin"] = _minFps;
			data["fpsAvg"] = _averageFps;
			// Band times divided by the duration give fractions, so the three FPS fractions add up
			// to 1, as do the three ping fractions.
			data["had_fps_less_20"] = _fpsLess20 / _duration;
			data["had_fps_20_25"] = _fpsFrom20To25 / _duration;
			data["had_fps_greater_25"] = _fpsGreater25 / _duration;
			data["avg_ping"] = _averagePing;
			data["kb_sent"] = _bytesSent / 1024f;
			data["kb_received"] = _bytesReceived / 1024f;
			data["had_ping_0_100"] = _pingLess100 / _duration;
			data["had_ping_101_500"] = _ping101_500 / _duration;
			data["had_ping_500_plus"] = _pingGreater500 / _duration;

			data["used_memory_start_fight"] = _usedMemory;
			data["used_memory_end_fight"] = GetAllocatedMemory();
		}

		private int GetAllocatedMemory()
		{
			// Shifting right by 20 turns bytes into whole MiB; for example, 157,286,400 bytes give
			// 150.
			return (int)(UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong() >> 20);
		}

		private void OnNetworkInBytes(int bytes)
		{
			_bytesReceived += bytes;
		}

		private void OnNetworkOutBytes(int bytes)
		{
			_bytesSent += bytes;
		}

		private void OnNetworkPing(float ping)
		{
			_currentPing = ping;
		}
	}
}
