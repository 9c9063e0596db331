/*
 * Counts down the configured aim-lock time while the timer is active, then stops and calls the
 * callback once.
 */
using System;
using ServerData;
using UI.Screens.Common;
using UnityEngine;

namespace GamePlay
{
	public class FightProblemAimLockTimer
	{
		private float _timer;
		private readonly Storage _storage;
		private readonly Action _callback;

		public bool IsActive { get; private set; }
		
		public FightProblemAimLockTimer(Action callback)
		{
			_storage = Storage.GetStorage();
			_callback = callback;
		}

		public void Start()
		{
			// Start is ignored while paused, so the timer stays inactive until it is started
			// again.
			if (_paused)
			{
				return;
			}
            Reset();
			
			IsActive = true;
		}

		public void Stop()
		{
			IsActive = false;
		}

		public void Reset()
		{
			_timer = _storage.FightSettings.AnomalousSituationLockTime;
			// A setting of zero or less becomes int.MaxValue seconds.
			if (_timer <= 0)
			{
				_timer = int.MaxValue;
			}
		}

		public void Update()
		{
			if (_paused)
			{
				return;
			}
			
			if (IsActive)
			{
				_timer -= Time.deltaTime;
				if (_timer <= 0)
				{
					Stop();
					_callback.SafeInvoke();
				}
			}
		}

		private bool _paused;

		public void Pause()
		{
			_paused = true;
		}

		public void Continue()
		{
			_paused = false;
		}
	}
}
