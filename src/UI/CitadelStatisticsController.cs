/*
 * Counts interface statistic events per item id and sends them to the server, one item per
 * cooldown period. Callers use the static Enqueue, which posts a message to the component's
 * subscription, and Update drains the counts one command at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide.Commands;
using UnityEngine;
using Yarx;

namespace UI
{
	public class CitadelStatisticsController : MonoBehaviour
	{
		private const string EVENT_ENQUEUE_ITEM = "CitadelStatisticsController.enqueueItem";

		/// <summary>
		/// Maps an item id to the number of events since it was last sent: calling Enqueue(5) three
		/// times before a send produces one command carrying (5, 3).
		/// </summary>
		private readonly Dictionary<int, int> _queue = new Dictionary<int, int>();

		private CompositeDisposable _subscriptions;
		private float _timer;
		private float _cooldown;

		private void Awake()
		{
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<int>(EVENT_ENQUEUE_ITEM, OnEnqueueItem)
			};

			_cooldown = Storage.GetStorage().Settings.CitadelStatisticCooldown;
		}

		private void OnDestroy()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		public static void Enqueue(int itemId)
		{
			CommandsStreams.Main.OnNext(EVENT_ENQUEUE_ITEM, itemId);
		}

		private void OnEnqueueItem(int itemId)
		{
			if (_queue.ContainsKey(itemId))
			{
				_queue[itemId] += 1;
			}
			else
			{
				_queue.Add(itemId, 1);
			}
		}
		
		private void Update()
		{
			_timer -= Time.deltaTime;
			// The timer starts at zero and keeps falling while the queue is empty, so an item
			// enqueued after an idle period is sent on the next frame.
			if (_timer > 0) return;

			if (_queue.Count > 0)
			{
				var stat = _queue.First();
				
				var command = new ServerSide.Commands.ServerSide.Commands.CitadelInterfaceStatCommand(stat.Key, stat.Value);
				command.OnError = Debug.LogError;
				command.OnSuccess = _ => { };
				
				CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);

				// The entry is removed after its command is posted, so later events for the same
				// id start a new count.
				_queue.Remove(stat.Key);

				ResetTimer();
			}
		}

		private void ResetTimer()
		{
			_timer = _cooldown;
		}
	}
}
