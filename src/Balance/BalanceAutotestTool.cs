using Assets.Scripts.Common;
using Balance.Settings;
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
			Debug.Log("Please add define 'BALANCE_BENCHMARK'!");
		}

		void Update()
		{
			if (_autotestGameTime != null)
			{
				for(int i=0;i < _gameUpdatesPerUnitFrame;i++)
				{
					_autotestGameTime.Update();
				}
			}
		}

		void OnDestroy()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}
    }
}
