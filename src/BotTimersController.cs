/*
 * Takes a pooled BotTimer for each "Connector.startBotTimer" command on the main stream and
 * returns it to the pool once its time runs out or its unit is no longer alive. The subscription
 * made in Awake is disposed in OnDestroy.
 */
using Assets.Scripts.Common;
using GamePlay;
using Network;
using System.Linq;
using UI.Screens.Common;
using UnityEngine;
using Yarx;

public class BotTimersController : MonoBehaviour
{
	[SerializeField]
	private BotTimer _timerPrefab;
	private MonoBehaviourPool<BotTimer> _timers;
	private CompositeDisposable _subscriptions;

	private const int POOL_INITIAL_COUNT = 4;

	void OnDestroy()
	{
		Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
	}


	void Awake()
	{
		_subscriptions = new CompositeDisposable
		{
			CommandsStreams.Main.Subscribe<StartBotTimerData>("Connector.startBotTimer", StartTimer)
		};

		_timers = new MonoBehaviourPool<BotTimer>(_timerPrefab, transform, POOL_INITIAL_COUNT);
	}

	void Update()
	{
		for (int i = _timers.UsedItems.Count - 1; i >= 0; i--)
		{
			BotTimer timer = _timers.UsedItems[i];
			if (!timer.IsActive || !timer.Unit.IsAlive)
			{
				_timers.Release(timer);
			}
		}
	}

	private void StartTimer(StartBotTimerData startBotData)
	{
		Unit unit = Unit.GetUnit(startBotData.UnitId);
		BotTimer timer = _timers.Take();

		// Initialize resets the pooled instance's remaining time and unit, so a reused timer
		// starts fresh.
		timer.Initialize(unit, startBotData.Timer);
	}
}
