/*
 * Self-destruct attack. The bot charges, rushes toward a point near its target, and when the
 * action ends after that rush it explodes and then takes an explosive hit itself. BeginInvoke
 * starts a timer at ChargingTime + AtackTime, works out the run slot and speed, and shows a
 * detonation marker and damage zone. Invoke counts the timer down, aiming during the charge and
 * launching the rush when the timer reaches AtackTime. LastInvoke hides the marker and then either
 * detonates, if the rush was launched, or cancels the charging animation. OnStopMove ends the
 * action once the rush movement stops.
 */
using System;
using UnityEngine;
using Assets.Scripts.Common;
using Network.Client;
using GamePlay;
using static GamePlay.Grenade;

namespace Network.AI
{
    [Serializable]
    public partial class DetonateAction : AttackableInZone
    {
        /// <summary>
        /// Position where the detonation marker and damage zone are shown: the run point moved to
        /// the target's height.
        /// </summary>
        private Vector3 _detonateIndicatorPosition;

        public float DamageModifier = 1f;
        public float Radius = 5f;
        public float ChargingTime = 2f;
        public float AtackTime = 0.5f;
        public float DetonateTime;
        public float Distance;
        public bool FriendlyFire;
        public int Stun;
        public bool UseRaycast = false;
        /// <summary>
        /// Counts down from ChargingTime + AtackTime. Above AtackTime the bot is charging; at or
        /// below it, the rush has been launched.
        /// </summary>
        private float _timer;
        /// <summary>
        /// Set once the rush is launched, or from the start when there is no charge or attack time.
        /// LastInvoke uses it to decide whether to explode.
        /// </summary>
        private bool _attack;
        /// <summary>
        /// Free slot at the run point. It is null when no target position was found or no slot was
        /// free; in that case no marker is shown and the launch step stops the action instead of
        /// rushing.
        /// </summary>
        private MapPoint.SlotData _slotToRun;
        /// <summary>
        /// Rush speed, chosen so the run distance is covered in AtackTime.
        /// </summary>
        private float _velocity;

        private const string RAYCAST_ORIGIN_TAG = "DetonateTarget";

        public override float BeginInvoke(Bot bot)
        {
            _timer = ChargingTime + AtackTime;
            // With no charging or attack time, the action counts as attacking from the start, so
            // LastInvoke will explode.
            _attack = _timer <= 0;
            
            CalculateSlotToRunAndVelocity(bot, AtackTime);

            if (!UseRaycast)
            {
                ShowDetonateTrajectory(bot, true);
            }

            if (_timer > 0)
            {
                SetCharging(bot, true);
            }

            bot.CurrentUnit.IsDetonateOrMelee = true;

            // Infinite duration: the action ends only through StopAction, called from OnStopMove
            // or DetonateAttack.
            return float.PositiveInfinity;
        }

        public override void LastInvoke(Bot bot)
        {
            ShowDetonateTrajectory(bot, false);

            if (_attack)
            {
                var info = bot.Description.Info;
                var storageBot = bot.Description.StorageBot;
                // Damage scales the bot's self-destroy damage by two multipliers and truncates the
                // result. Example: 100 × 1.5 × 0.5 gives 75.
                var damage = (int)(storageBot.SelfDestroyDamage * info.DamageMultiplier * DamageModifier);
                var u = bot.CurrentUnit;
                var position = u.transform.position;
                // When DoOnDeath is set, the explosion is credited to the bot's last killer;
                // otherwise it is credited to the bot itself.
                var damageOwnerId = GetDamageOwnerId(bot);
                bot.Explosion(position, Radius, damage, FriendlyFire, Stun, damageOwnerId);

                // After damaging everything around it, the bot takes an explosive hit of its own
                // at its chest position.
                var hpData = HpData.CreateExplosion(-1, position, bot.FullHealth, bot.Health, bot.FullHealth, damageOwnerId, bot.Id, bot, u.FirstChest.position, DamageTypeCode.Explosive, TypeE.Grenade);
                bot.Hit(hpData);
            }
            else
            {
                SetCharging(bot, false);
                bot.CurrentUnit.IsDetonateOrMelee = false;
            }
        }

        public override void OnStopMove(Bot bot)
        {
            // The charging animation is cleared here only if the bot died during the move; every
            // other stop leaves that to LastInvoke.
            if (bot.Health <= 0)
            {
                SetCharging(bot, false);
            }

            bot.StopAction();
        }

        private void SetCharging(Bot bot, bool isCharging)
        {
            bot.CurrentUnit.SetAnimatorBool("isCharging", isCharging);
        }

        private void ShowDetonateTrajectory(Bot bot, bool showDetonateTrajectory)
        {
            var time = ChargingTime + AtackTime;
            var hasSlot = _slotToRun != null;
            // Without a run slot, the marker is hidden and placed at the origin, whatever the
            // caller asked for.
            showDetonateTrajectory = showDetonateTrajectory && hasSlot;
            var pos = hasSlot ? _detonateIndicatorPosition : Vector3.zero;
            bot.CurrentUnit.ShowDetonateAiming(showDetonateTrajectory, pos, Radius, time);
            var gameObject = bot.CurrentUnit.gameObject;
            if (showDetonateTrajectory)
            {
                // The damage zone is added and removed through the server command stream, keyed by
                // the unit's game object and layer.
                CommandsStreams.Server.OnNext("DamageZonesController.addDamageZone", gameObject.layer, Radius, pos, gameObject);
            }
            else
            {
                CommandsStreams.Server.OnNext("DamageZonesController.removeDamageZone", gameObject.layer, gameObject);
            }
        }

        private string GetDamageOwnerId(Bot bot)
        {
            return DoOnDeath ? bot.GetStatistics().LastKillerId : bot.Id;
        }

        public override void Invoke(Bot bot)
        {
            // Charging phase: the bot aims at the run slot on each tick and launches the rush on
            // the tick the timer crosses AtackTime.
            if (_timer > AtackTime)
            {
                _timer -= ServerSide.Time.GameTime.DeltaTime;
                if (!UseRaycast && _slotToRun != null)
                {
                    bot.AimAtOpponent(_slotToRun.Transform);
                }
                if (_timer <= AtackTime && bot.CurrentUnit != null)
                {
                    DetonateAttack(bot);
                }
            }
            else if (_timer > DetonateTime && DetonateTime > 0)
            {
                _timer -= ServerSide.Time.GameTime.DeltaTime;
                if (_timer < DetonateTime)
                {
                    bot.CurrentUnit.SetIsRunning(false);
                }
            }
        }

        private void CalculateSlotToRunAndVelocity(Bot bot, float duration)
        {
            Vector3 targetPos;
            var botPos = bot.CurrentUnit.transform;
            // Raycast mode casts from the chest toward the tagged child object. The first hit
            // point becomes the target, or the child itself when nothing is hit.
            if (UseRaycast)
            {
                var origin = bot.CurrentUnit.transform.FindChildByTag(RAYCAST_ORIGIN_TAG);
                var fakeCamera = bot.CurrentUnit.Chest.transform.position;
                var cameraToTarget = new Ray(fakeCamera, origin.position - fakeCamera);
                var targetDistance = Vector3.Distance(fakeCamera, origin.position);
                targetPos = Physics.Raycast(cameraToTarget, out var hit, targetDistance) ? hit.point : origin.position;
            }
            else if (!AttackInZone)
            {
                // Opponent mode returns without setting a slot when there is no opponent unit, so
                // the later launch step stops the action.
                var opponent = bot.GetOpponent();
                if (opponent != null && opponent.CurrentUnit != null)
                {
                    targetPos = opponent.CurrentUnit.transform.position;
                }
                else
                {
                    return;
                }
            }
            else
            {
                // Zone mode asks the movement manager for a position derived from AttackSide.
                var instance = PlayerMovementManager.Get();
                targetPos = instance.GetPositionByNormalizedValue(AttackSide.GetSingle());
            }

            var distanceToPoint = Vector3.Distance(targetPos, botPos.position);
            var directionToTarget = targetPos - botPos.position;
            // The run ends Distance short of the target, but a target within Distance is reached
            // in full. Example: a target 10 away with Distance 3 gives a run of 7; a target 2 away
            // gives a run of 2.
            if (distanceToPoint > Distance)
            {
                distanceToPoint -= Distance;
            }
            var runtPos = botPos.position + (directionToTarget.normalized * distanceToPoint);
            _detonateIndicatorPosition = runtPos;
            _detonateIndicatorPosition.y = targetPos.y;
            // A new map point is created at the run position so that a slot can be taken from it
            // for DetonateMove.
            var mapPoint = MapPoint.CreatePoint(-2, runtPos, botPos.rotation);
            _slotToRun = mapPoint.TakeFreeSlot();
            // Example: a run of 7 over an AtackTime of 0.5 gives a speed of 14.
            _velocity = distanceToPoint / duration;
        }

        private void DetonateAttack(Bot bot)
        {
            if (_slotToRun != null)
            {
                // Rushes at the computed speed. The last argument is true unless raycast mode is
                // on.
                bot.DetonateMove(_slotToRun, _velocity, !UseRaycast);
                _attack = true;
            }
            else
            {
                bot.StopAction();
            }
        }
    }
}
