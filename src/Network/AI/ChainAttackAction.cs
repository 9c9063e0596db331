/*
 * Ranged attack that switches to a nearby live opponent when its current one dies, and whose
 * firing window calls the bot's chain attack with the configured damage modifiers, target count
 * and chain distance. BeginInvoke captures the opponent. Invoke replaces a dead opponent, or stops
 * the action when none is found within TargetSearchDistance. ShootProcessing steps the shared
 * timer down through a preparation band and then a firing band.
 */
using Network.Client;
using UnityEngine;

namespace Network.AI
{
    [System.Serializable]
    public class ChainAttackAction : ShootAction
    {
        public int MaxTargetsCount = 0;
        public float BaseDamageModifier = 1f;
        public float OtherTargetsDamageModifier = 1f;
        public float MaxChainDistance = 0;
        public float TargetSearchDistance = 0;

        private Network.Client.Player _opponent;

        public override float BeginInvoke(Bot bot)
        {
            _opponent = bot.GetOpponent();
            return base.BeginInvoke(bot);
        }

        public override void Invoke(Bot bot)
        {
            if (!_opponent.Alive)
            {
                _opponent = FindNearestOpponent(bot, _opponent, TargetSearchDistance);
                if (_opponent != null)
                {
                    bot.SetOpponent(_opponent);
                }
                else
                {
                    bot.StopAction();
                    return;
                }
            }

            base.Invoke(bot);
        }

        protected override void ShootProcessing(Bot bot)
        {
            // The timer has two bands. Above ExitTime + _duration the shot is being prepared; from
            // there down to ExitTime the bot fires; crossing ExitTime ends the fire. Example: with
            // ExitTime 1, _duration 2 and the timer at 4, the bot prepares until the timer reaches
            // 3 and fires from 3 down to 1.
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
                    bot.PlayerShootEndSound();
                }
                else if (bot.Weapon.CanShoot)
                {
                        bot.ChainAttack(BaseDamageModifier, OtherTargetsDamageModifier, MaxTargetsCount, MaxChainDistance);
                        _shot = true;
                }
            }
        }
    }
}
