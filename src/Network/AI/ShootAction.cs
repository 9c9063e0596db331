/*
 * Runs a timed shot at the bot's opponent. BeginInvoke sets a start delay and a countdown of
 * PrepareTime + ExitTime + a random duration. Each Invoke first waits out the start delay, then
 * aims and steps the countdown through the prepare, fire and exit phases. The action stops early
 * when the opponent or its unit is gone. Break and LastInvoke turn off firing and the aiming
 * notification, and a stasis break records that firing should be re-enabled.
 */
using System;
using GamePlay;
using JetBrains.Annotations;
using Network.Client;
using UnityEngine;
using Utils = Assets.Scripts.Common.Utils;

namespace Network.AI
{
	/// <summary>
	/// Бот осуществляет выстрел. Доступно когда рядом есть игрок, в которого можно стрелять. Выполнение заканчивается при Duration &lt; 0.
	/// </summary>
	[Serializable]
	public class ShootAction : ActionBase
    {
		public float PrepareTime = 1f;
		public float ExitTime = 1f;
		public float StartTime = 0.2f;
		public float DurationMin;
		public float DurationMax;

	    protected bool _shot;
	    protected float _timer;
	    protected float _duration;

        private float _startTimer;
        protected bool _shouldRestoreIsFiring;

	    public override bool IsAvailable(Bot bot)
		{
		    return base.IsAvailable(bot) && IsThereOpponent(bot);
		}

		public override float BeginInvoke(Bot bot)
		{
			bot.UpdatePriorityTarget();
			bot.StartAimingNotification();

            _startTimer = StartTime;
			_duration = UnityEngine.Random.Range(DurationMin, DurationMax);
			// Example: PrepareTime 1, ExitTime 1 and duration 2 give a timer of 4. It prepares
			// from 4 to 3, fires from 3 to 1 and idles below 1; the returned length is 4 +
			// StartTime.
			_timer = PrepareTime + ExitTime + _duration;

			_shot = false;
            return _timer + StartTime;
		}

	    public override void Invoke(Bot bot)
        {
            if (!IsThereOpponent(bot))
            {
                bot.StopAction();
                return;
            }

            if (WaitStart(bot))
            {
                return;
            }

			AimAtOpponent(bot);
            ShootProcessing(bot);
        }

	    protected virtual void ShootProcessing(Bot bot)
        {
            // Prepare phase: crossing ExitTime + _duration ends the preparation, and no shot is
            // fired on that tick.
            if (_timer > ExitTime + _duration)
            {
                _timer -= ServerSide.Time.GameTime.DeltaTime;
                if (_timer <= ExitTime + _duration)
                {
                    bot.StopShotPreparing();
                }
            }
            else if (_timer > ExitTime)
            {
                _timer -= ServerSide.Time.GameTime.DeltaTime;
                if (_timer <= ExitTime)
                {
                    bot.CurrentUnit.IsFiring = false;
                    bot.StopAimingNotification();
                    bot.PlayerShootEndSound();
                }
                else if (bot.Weapon.CanShoot)
                {
                    if (_shouldRestoreIsFiring)
                    {
                        bot.CurrentUnit.IsFiring = true;
                        _shouldRestoreIsFiring = false;
                    }
                    // A shot is attempted on each tick of the fire window on which the weapon
                    // reports CanShoot.
                    bot.Shoot();
                    _shot = true;
                }
            }
	    }

		public override void LastInvoke(Bot bot)
		{
            _shouldRestoreIsFiring = false;
            bot.CurrentUnit.IsFiring = false;
            bot.StopAimingNotification();
		}

        public override void Break(Bot bot, BreakReason reason)
        {
            // The flag is set only for a stasis break while firing; ShootProcessing then turns
            // IsFiring back on before its next shot. For a non-negative ExitTime, resetting _timer
            // to 0 leaves the countdown past the fire window.
            _shouldRestoreIsFiring = reason == BreakReason.Stasis && bot.CurrentUnit.IsFiring;
            if (bot.CurrentUnit.IsFiring)
            {
                bot.CurrentUnit.IsFiring = false;
                bot.StopAimingNotification();
                bot.PlayerShootEndSound();
                _timer = 0f;
            }
            
            base.Break(bot, reason);
        }

        protected virtual void AimAtOpponent(Bot bot)
        {
            bot.AimAtOpponent();
        }

        protected virtual bool IsThereOpponent(Bot bot)
        {
            var opponent = bot.GetOpponent();
            return opponent != null && opponent.CurrentUnit != null;
        }
        protected virtual bool WaitStart(Bot bot)
        {
            // Returns false only once the start timer reports Expired; the Completed tick calls
            // OnCompleteWaitTime and, like every earlier tick, still skips aiming and shooting.
            var stage = Utils.UpdateTimer(ref _startTimer, ServerSide.Time.GameTime.DeltaTime);
            if (stage == Common.TimerState.Expired)
            {
                return false;
            }

            if (stage == Common.TimerState.Completed)
            {
                OnCompleteWaitTime(bot);
            }

            return true;
        }

		protected virtual void OnCompleteWaitTime(Bot bot)
	    {
            if (PrepareTime > 0f)
            {
                bot.StartShotPreparing(PrepareTime);
            }
            bot.UpdateAimingTarget();
	        bot.CurrentUnit.IsFiring = true;
        }

		protected Player FindNearestOpponent(Bot bot, Player oppenent, float radius)
		{
			var opponents = bot.GetOpponents(false);
			// No candidate is returned when there are no opponents, or when a priority target
			// exists that the bot may select.
			if (opponents.Count == 0 || (bot.CanSelectPriorityTarget() && opponents.Find(player => player.IsPriorityTarget) != null))
			{
				return null;
			}

			if (oppenent.CurrentUnit == null)
			{
				// Without a unit for the reference opponent, distances cannot be measured, so a
				// random opponent is picked.
				return Utils.GetRandom(opponents);
			}
				
			var newOppenent = Utils.FindMin(opponents, player => Distance(oppenent, player));
			// Otherwise the opponent closest to the reference one is returned, but only if it is
			// nearer than radius.
			return newOppenent != null && Distance(oppenent, newOppenent) < radius ? newOppenent : null;
		}

		private static float Distance(Player oppenent, Player player)
		{
			return UnityEngine.Vector3.Distance(oppenent.CurrentUnit.transform.position, player.CurrentUnit.transform.position);
		}
    }

    [AddComponentMenu("AI/Shoot Action")]
    public class ShootActionDescription : ActionDescription
    {
        public ShootAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
