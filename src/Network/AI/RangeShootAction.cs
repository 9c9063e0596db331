/*
 * Shooting action that sweeps the bot's aim across the blue group's path instead of tracking the
 * opponent. StartPoint and EndPoint are normalized positions along that path. BeginInvoke locks
 * the bot's orientation and turns off aiming at the opponent, and LastInvoke restores both.
 */
using GamePlay;
using Network.Client;
using ServerData;
using ServerSide.Time;
using UnityEngine;

namespace Network.AI
{
    [System.Serializable]
	public class RangeShootAction : ShootAction
    {
        [Range(-1.0f, 1.0f)] public float StartPoint;
        [Range(-1.0f, 1.0f)] public float EndPoint;

        public RangeShootAction() { }

        public override float BeginInvoke(Bot bot)
        {
            bot.LockOrientationUpdate(true);
            bot.CanAimAtOpponent = false;
            return base.BeginInvoke(bot);
        }

        public override void Invoke(Bot bot)
        {
            // The action stops as soon as no opponent remains.
            if (!IsThereOpponent(bot))
            {
                bot.StopAction();
                return;
            }

            // While WaitStart reports true, no shooting step runs.
            if (WaitStart(bot))
                return;

            ShootProcessing(bot);
        }

        protected override void OnCompleteWaitTime(Bot bot)
        {
            if (PrepareTime > 0)
                bot.StartShotPreparing(PrepareTime);
            bot.UpdateAimingTarget();
        }

        protected override void ShootProcessing(Bot bot)
        {
            var platform = PlayerMovementManager.Get(Groups.Blue);
            // _timer counts down through phases: above ExitTime + _duration is preparation, and
            // between ExitTime and that value is firing. Example: with ExitTime 0.5, _duration 2
            // and PrepareTime 1, preparation lasts while the timer falls from 3.5 to 2.5, and
            // firing lasts until 0.5.
            if (_timer > ExitTime + _duration)
            {
                if (platform != null)
                {
                    Player opponent = bot.GetOpponent();
                    Vector3 startPos = opponent.CurrentUnit.TransformPosition;
                    Vector3 endPos = platform.GetPositionByNormalizedValue(EndPoint);

                    // norm grows from 0 toward 1 as the timer falls through PrepareTime, which
                    // moves the aim from the opponent's unit to EndPoint.
                    float norm = Mathf.Clamp01(1 - (_timer - (ExitTime + _duration)) / PrepareTime);
                    Vector3 currentPos = Vector3.Lerp(startPos, endPos, norm);
                    bot.AimAtPoint(currentPos, 0);
                }

                _timer -= GameTime.DeltaTime;
                // Crossing into the firing phase ends shot preparation.
                if (_timer <= ExitTime + _duration)
                    bot.StopShotPreparing();
            } else if (_timer > ExitTime)
            {
                _timer -= GameTime.DeltaTime;
                if (_timer <= ExitTime)
                    bot.StopFire();
                else
                {
                    // While the weapon cannot shoot, the frame passes without aiming or firing,
                    // but the timer still runs down.
                    if (bot.CurrentUnit.CurrentWeapon.CanShoot)
                    {
                        bot.CurrentUnit.IsFiring = true;
                        if (_shouldRestoreIsFiring)
                        {
                            bot.CurrentUnit.IsFiring = true;
                            _shouldRestoreIsFiring = false;
                        }
                        if (platform != null)
                        {
                            // norm runs from 1 to 0 during firing, so the sweep starts at EndPoint
                            // and ends at StartPoint. With the numbers above, timer 1.5 aims at
                            // their midpoint.
                            var norm = (_timer - ExitTime) / _duration;
                            var value = Mathf.Lerp(StartPoint, EndPoint, norm);
                            Vector3 pos = platform.GetPositionByNormalizedValue(value);
                            bot.AimAtPoint(pos, 0);
                        }
                        bot.Shoot();
                        _shot = true;

                    }
                }
            }
        }

        public override void LastInvoke(Bot bot)
        {
            base.LastInvoke(bot);
            
            bot.LockOrientationUpdate(false);
            bot.CanAimAtOpponent = true;
        }
    }
}
