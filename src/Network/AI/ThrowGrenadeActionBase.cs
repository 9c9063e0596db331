/*
 * Grenade-throw action for bots. BeginInvoke stands the bot up, starts the "GrenadePrepare"
 * animation and returns an unbounded duration. Invoke aims at the opponent every tick and counts
 * down the prepare timer; when it runs out, ThrowGrenade picks an impact point and enqueues the
 * grenade. The animator's "GrenadeThrown" event then starts the exit timer, and the action stops
 * when that timer expires.
 */
using GamePlay;
using Network.Client;
using System;
using UnityEngine;

namespace Network.AI
{
    [Serializable]
    public class ThrowGrenadeAction : AttackableInZone
    {
        public bool FriendlyFire;
        [Tooltip("Длительность нанесения урона (нулевое значение - мгновенный урон без таймера)")]
        public float DamageDuration;
        [Tooltip("Частота нанесения урона")]
        public float DamagePeriod;

        public float _prepareTime = 1;
        public float ExitTime = 1;
        public float _maxHeight = 5;
        public float _timerModifier = 1.0f;
        public float _radiusModifier = 1.0f;
        public float _scattering = 0.5f;
        public float FlightDuration = 1.0f;

        private float _prepareTimer;
        private float _exitTimer;
        private Unit _targetUnit;
        private Player _opponent;

        public override bool IsAvailable(Bot bot)
        {
            // Bots at a point that restricts them to sitting cannot throw.
            bool sitPoint = bot.CurrentSlot.Point.PositionRestriction != Pose.Sit;

            return sitPoint && base.IsAvailable(bot) && bot.GetOpponent() != null;
        }

        public override float BeginInvoke(Bot bot)
        {
            bot.Up();
            // The timers are fields of the action instance, so they are reset each time the action
            // begins.
            _prepareTimer = _prepareTime;
            _exitTimer = 0;
            bot.UpdatePriorityTarget();
            _opponent = bot.GetOpponent();

            bot.CurrentUnit.SetAnimatorTrigger("GrenadePrepare");

            // A prepare time of zero throws at once, without waiting for a tick.
            if (_prepareTimer < Mathf.Epsilon)
            {
                ThrowGrenade(bot);
            }

            return float.PositiveInfinity; // Время продолжительности установлено на PrepareAnimation.OnAnimatorEvent->"GrenadeThrown"
        }

        public override void Invoke(Bot bot)
        {
            var unit = _opponent.CurrentUnit;

            if (unit != null)
            {
                bot.AimAtOpponent(unit.transform, 0f);
            }
            else
            {
                bot.AimAtOpponent();
            }

            // While preparing, the method returns early; the exit timer only becomes positive
            // after the GrenadeThrown event.
            if (_prepareTimer > 0)
            {
                _prepareTimer -= ServerSide.Time.GameTime.DeltaTime;

                // Example: a prepare time of 1 and DeltaTime 0.02 throw on about the 50th tick.
                if (_prepareTimer <= 0)
                {
                    ThrowGrenade(bot);
                }

                return;
            }

            if (_exitTimer > 0)
            {
                _exitTimer -= ServerSide.Time.GameTime.DeltaTime;
                if (_exitTimer <= 0)
                {
                    bot.StopAction();
                }
            }
        }

        public override void Break(Bot bot, BreakReason reason)
        {
            // Clears both triggers so that neither stays pending on the animator after an
            // interrupted throw.
            bot.CurrentUnit.ResetAnimatorTrigger("GrenadePrepare");
            bot.CurrentUnit.ResetAnimatorTrigger("PrepareFinish");
        }

        public override void LastInvoke(Bot bot)
        { }

        public override void OnAnimatorEvent(Bot bot, string name)
        {
            if (name != "GrenadeThrown")
            {
                return;
            }

            _exitTimer = ExitTime;

            // A non-positive ExitTime ends the action as soon as the grenade leaves the hand.
            if (ExitTime <= 0)
            {
                bot.StopAction();
            }
        }

        public void ThrowGrenade(Bot bot)
        {
            var unit = _opponent.CurrentUnit;

            var attackPoint = Vector3.zero;
            // Aimed throw when the opponent has a unit and the action is not in zone mode;
            // otherwise a fixed side of the zone is targeted.
            if (unit != null && !AttackInZone)
            {
                attackPoint = unit.transform.position;

                if (_opponent.Group == Groups.Blue)
                {
                    // Blue-group opponents are hit along the movement path at their angle plus a
                    // random offset in [-_scattering, _scattering].
                    attackPoint = PlayerMovementManager.Get().GetPosition(_opponent.CurrentAngle + UnityEngine.Random.Range(-_scattering, _scattering));
                }
                else
                {
                    // Other opponents get an offset of random length up to _scattering in a random
                    // horizontal direction.
                    float theta = UnityEngine.Random.value * Mathf.PI * 2;
                    float radiusPercent = UnityEngine.Random.value * _scattering;
                    attackPoint += new Vector3(radiusPercent * Mathf.Sin(theta), 0, radiusPercent * Mathf.Cos(theta));
                }
            }
            else
            {
                var pmm = PlayerMovementManager.Get();
                // Center maps to 0, Left to -1, and any other side to 1.
                var normalizedValue = AttackSide == ViewSide.Center ? 0 : AttackSide == ViewSide.Left ? -1 : 1;
                attackPoint = pmm.GetPositionByNormalizedValue(normalizedValue);
            }

            var grenadesParams = bot.Description.StorageBot;
            var botInfo = bot.Description.Info;

            // Example: GrenadeDamage 40 with DamageMultiplier 1.5 gives 60.
            var damage = Mathf.RoundToInt(grenadesParams.GrenadeDamage * botInfo.DamageMultiplier);
            var timer = grenadesParams.GrenadeTimer * _timerModifier;
            var iconRadius = grenadesParams.GrenadeRadius * _radiusModifier;
            // The damage radius is the same as the radius shown on the icon.
            var damageRadius = iconRadius;

            var grenadeData = new GrenadeData(-1, attackPoint, damage, 0, _maxHeight, timer, damageRadius, iconRadius, FriendlyFire);
            grenadeData.FlightDuration = FlightDuration;
            grenadeData.DamageDuration = DamageDuration;
            grenadeData.DamagePeriod = DamagePeriod;
            bot.EnqueueGrenade(grenadeData);
            // Signals the animator that preparation is done once the grenade is queued.
            bot.CurrentUnit.SetAnimatorTrigger("PrepareFinish");
        }
    }

    [AddComponentMenu("AI/Throw Grenade Action")]
    public class ThrowGrenadeActionDescription : ActionDescription
    {
        public ThrowGrenadeAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
