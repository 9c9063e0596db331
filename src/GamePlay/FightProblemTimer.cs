/*
 * Counts down how long firing may go on, with a grace period. After Stop, the remaining time is
 * kept for the cooldown length, and a Start within it resumes from there, less the time spent
 * stopped, instead of resetting.
 */
using System;
using ServerData;
using UI.Screens.Common;
using UnityEngine;

namespace GamePlay
{
	public class FightProblemTimer
	{
		private float _timer;
		private float _cooldownTimer;
		private readonly Storage _storage;
		private readonly Action _callback;

		private bool _cooldownActive;

		public bool IsActive { get; private set; }

		public FightProblemTimer(Action callback)
		{
			_storage = Storage.GetStorage();
			_callback = callback;
		}

		public void Start()
		{
			if (_paused)
			{
				return;
			}
            Reset();
			
			IsActive = true;
			// Cleared only after Reset, because Reset reads it to choose between resuming and
			// starting fresh.
			_cooldownActive = false;
		}

		public void Stop()
		{
			// Stopping an inactive timer cancels any pending cooldown.
			_cooldownActive = IsActive;
			IsActive = false;
		}

		public void Reset()
		{
			var cooldown = _storage.FightSettings.AnomalousSituationCooldown;
			if (_cooldownActive)
			{
				// Example: 10 s limit, fire for 4 s (6 left), stop, restart 1 s into a 3 s
				// cooldown: _timer becomes 6 - (3 - 2) = 5.
				_timer -= cooldown - _cooldownTimer;
			}
			else
			{
				_timer = _storage.FightSettings.AnomalousSituationTime;
				if (_timer <= 0)
				{
					_timer = int.MaxValue;
				}
			}
			
			_cooldownTimer = cooldown;
		}

		public void StartIfNeeded()
		{
			if (IsActive)
			{
				return;
			}
			
			Start();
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
			if (_cooldownActive)
			{
				_cooldownTimer -= Time.deltaTime;
				if (_cooldownTimer <= 0)
				{
					_cooldownActive = false;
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

		/// <summary>
		/// Dropping the cooldown first makes a running timer start over with the full time; an idle
		/// one stays idle.
		/// </summary>
		public void Restart()
		{
			var isActive = IsActive;
			IsActive = false;
			_cooldownActive = false;
			if (isActive)
			{
				Start();
			}
		}
	}
}
