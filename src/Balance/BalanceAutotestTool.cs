using System;
using Assets.Scripts.Common;
using Balance.Settings;
using ServerSide;
using ServerSide.Time;
using UnityEngine;
using Yarx;

namespace Balance
{
    /// <summary>
    /// Scene entry point for balance autotests. Each frame it advances the autotest clock several
    /// times; that happens only once the clock has been assigned.
    /// </summary>
    public class BalanceAutotestTool : MonoBehaviour
	{
		[SerializeField] private AutotestGameSettings[] _gamesSettings;
		private int _currentActiveGameIndex;
        private CompositeDisposable _subscriptions;
		private AutotestGamesController _autotestGamesController;
		private AutotestGameTime _autotestGameTime;
		/// <summary>
		/// A float limit on an int loop counter, so a fractional value rounds the loop count up.
		/// </summary>
		[SerializeField] private float _gameUpdatesPerUnitFrame = 300;
		[SerializeField] private float _maxGameDuration = 600;
		[SerializeField] [Range(1, 20)] private int _maxActiveGames = 20;
		public static bool IsActive { get; private set; }

		private void Awake()
		{
		}

		private void Start()
		{
#if BALANCE_BENCHMARK
			IsActive = true;
			// The games are created from the storage and the user info, so they start once both are there.
			CommandsStreams.Main.OnNext<Action<ServerData.Storage, AuthServer>>(AuthServerBehaviour.EVENT_GET_STORAGE_AND_SERVER, (storage, server) =>
				CommandsStreams.Main.OnNext<Action<UserInfo>>(AuthServerBehaviour.EVENT_GET_USER_INFO, userInfo => StartGames()));
#else
			Debug.Log("Please add define 'BALANCE_BENCHMARK'!");
#endif
		}

#if BALANCE_BENCHMARK
		private void StartGames()
		{
			_autotestGameTime = new AutotestGameTime(Time.fixedDeltaTime);
			GameTime.Instance.SetTimeEngine(_autotestGameTime);
			_currentActiveGameIndex = 0;
			StartCurrentGames();
		}

		/// <summary>
		/// One settings entry at a time; after the last one the tool is no longer active.
		/// </summary>
		private void StartCurrentGames()
		{
			if (_currentActiveGameIndex >= _gamesSettings.Length)
			{
				_autotestGamesController = null;
				IsActive = false;
				Debug.Log("Balance autotest finished");
				return;
			}

			var settings = _gamesSettings[_currentActiveGameIndex];
			_autotestGamesController = new AutotestGamesController(settings, settings.CountStarts, _maxGameDuration, _maxActiveGames);
		}
#endif

		void Update()
		{
			if (_autotestGameTime != null)
			{
				for(int i=0;i < _gameUpdatesPerUnitFrame;i++)
				{
					_autotestGameTime.Update();
				}
			}
#if BALANCE_BENCHMARK
			if (_autotestGamesController != null)
			{
				_autotestGamesController.Update();
				if (!_autotestGamesController.IsActive)
				{
					_currentActiveGameIndex++;
					StartCurrentGames();
				}
			}
#endif
		}

		void OnDestroy()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}
    }
}
