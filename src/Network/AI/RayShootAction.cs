/*
 * Drives a beam attack on top of ShootAction's timeline. The start delay and the prepare phase
 * come from the base class, but ShootProcessing is replaced so that, during the fire window, the
 * beam deals damage in fixed periods to every player the ray touches instead of firing bullets.
 * Entering the fire window fires the "Punch" trigger once and leaving it stops preparing once,
 * guarded by two flags that BeginInvoke resets. Aiming is turned off when the wait ends and back
 * on in LastInvoke.
 */
using System;
using System.Collections.Generic;
using Network.Client;
using Network.Client.PsiPower;
using ServerSide.Time;
using UnityEngine;
using Utils = Assets.Scripts.Common.Utils;

namespace Network.AI
{
    /// <summary>
    /// Стреляет в игрока с помощью лучевого оружия. Доступно когда рядом есть игрок, в которого можно стрелять.
    /// </summary>
    [Serializable]
    public class RayShootAction : ShootAction
    {
        private const int PROJECTILES_COUNT_STUB = 15;

        public float RayRadius = 10f;

        /// <summary>
        /// На сколько секунд дольше активен луч
        /// </summary>
        public float EnableRayTime = 0.1f;
        public float MakeDamagePeriod = 0.5f;
        public float DamagePerSecondModifier = 1f;

        private float _makeDamageTimer;
        private bool _isShotPrepareStarted;
        private bool _isShotPrepareStoped;

        private int _hitIndex;

        public override float BeginInvoke(Bot bot)
        {
            // One counter value is taken per shot and stamped on every hit the beam deals, so all
            // damage ticks of one beam share it.
            _hitIndex = bot.CurrentUnit.BulletCounter++;
            _makeDamageTimer = MakeDamagePeriod;
            _isShotPrepareStoped = _isShotPrepareStarted = false;

            return base.BeginInvoke(bot);
        }

        public override void LastInvoke(Bot bot)
        {
            bot.CanAimAtOpponent = true;

            base.LastInvoke(bot);
        }

        protected override void ShootProcessing(Bot bot)
        {
            _timer -= GameTime.DeltaTime;

            // The fire window is strictly between ExitTime and ExitTime + _duration; above it the
            // countdown only runs through the prepare time.
            var timerActive = _timer > ExitTime && _timer < ExitTime + _duration;
            if (timerActive)
            {
                if (!_isShotPrepareStarted)
                {
                    _isShotPrepareStarted = true;
                    StartPrepare(bot);
                }

                MakeDamageWhileTimerActive(bot);
            }
            else if (_timer < ExitTime && !_isShotPrepareStoped)
            {
                _isShotPrepareStoped = true;
                StopPrepare(bot);
            }
        }

        private void MakeDamageWhileTimerActive(Bot bot)
        {
            _makeDamageTimer -= GameTime.DeltaTime;
            if (_makeDamageTimer < 0)
            {
                // Adding the period instead of resetting to it keeps the leftover time, so frame
                // length does not shift later ticks; with a 0.5 s period, hits land about 0.5, 1.0
                // and 1.5 s into the window.
                _makeDamageTimer += MakeDamagePeriod;
                DealDamage(bot);
            }
        }

        private void StartPrepare(Bot bot)
        {
            bot.CurrentUnit.SetAnimatorTrigger("Punch");
        }

        private void StopPrepare(Bot bot)
        {
            bot.StopShotPreparing();
            bot.CurrentUnit.IsFiring = false;
        }

        protected override void OnCompleteWaitTime(Bot bot)
        {
            bot.StartShotPreparing(PrepareTime + EnableRayTime);
            bot.CanAimAtOpponent = false;
            bot.CurrentUnit.IsFiring = true;
        }

        private void DealDamage(Bot bot)
        {
            var from = bot.CurrentUnit.TargetRay;
			var players = PlayerSensor.GetAffectedByRay(from, RayRadius, bot, bot.CurrentGame.Players);
            players.Remove(bot);

			var info = bot.Description.Info;

            var damagePerSecond = bot.Description.StorageBot.RayDps * DamagePerSecondModifier;
            // Damage per tick is the per-second rate over one period. Example: RayDps 20, modifier
            // 1, period 0.5 and multiplier 1.5 give RoundToInt(15) = 15.
            var damage = Mathf.RoundToInt(damagePerSecond * MakeDamagePeriod * info.DamageMultiplier);
            foreach (var other in players)
            {
                Damage damageValue = new Damage(DamageTypeCode.Fire, GamePlay.Grenade.TypeE.None, ServerData.BodyParts.None, damage, 0);
                var hp = HpData.Create(other.FullHealth, damage, damageValue, other.Health, bot.Id, other.Id, 
                    bot.Weapon.Id, Player.PlayerType.Enemy, false);
                hp.Counter = _hitIndex;
                hp.ProjectilesCount = PROJECTILES_COUNT_STUB;
                hp.FriendlyFire = true;
                other.Hit(hp);
            }
            
        }

		public override void Break(Bot bot, BreakReason reason)
		{
			// Unlike ShootAction.Break, this does not call the base, so no stasis restore of
			// IsFiring is recorded.
			StopPrepare(bot);
			bot.StopAction();
		}
    }
}
