/*
 * Melee attack in which the bot lerps from its slot to StopDistance short of the attack point,
 * punches, then lerps back, setting the unit position directly on each tick. PrepareAttack resets
 * the dash and return timers. Attacking then walks the phases in order: dash while _dashTimer
 * runs, wait out _delay and punch while _timer runs, return while _returnTimer runs, and finally
 * exit. If no opponent can be selected when the punch is due, _needMove makes later ticks retry
 * selection, restarting the dash on success or moving toward the opponent otherwise.
 */
using System;
using UnityEngine;

namespace Network.AI
{
    [Serializable]
    public class DashMeleeAction : MeleeAction
    {
        [Tooltip("Время рывка к цели")]
        public float DashDuration = 1.0f;
        [Tooltip("Дистанция остановки")]
        public float StopDistance = 3.0f;
        [Tooltip("Время возврата на исходную позицию")]
        public float ReturnDuration = 1.0f;

        /// <summary>
        /// The dash and return timers count down from their durations. _needMove marks a failed
        /// opponent selection that later ticks retry.
        /// </summary>
        private float _dashTimer;
        private float _returnTimer;
        private bool _needMove;

        protected override void PrepareAttack()
        {
            base.PrepareAttack();
            _dashTimer = DashDuration;
            _returnTimer = ReturnDuration;
            _needMove = false;
        }

        protected override void Attacking(Bot bot)
        {
            // The tick is skipped while the bot is walking or a punch animation is in progress.
            if (bot.IsMoving || _isAttacking) return;

            if (_attackPoint == null && !SelectOpponent(bot))
            {
                if (_timer <= 0)
                {
                    Exit(bot);
                }
                else
                {
                    TryMoveToOpponent(bot);
                }
                return;
            }

            bot.CurrentUnit.IsFiring = true;
            var currentSlotPos = bot.CurrentSlot.Transform.position;
            var opponentSlotPos = _attackPoint.transform.position;
            // Unit direction from the slot toward the attack point, used to place the stop point
            // StopDistance short of the target.
            var flatDirection = (opponentSlotPos - currentSlotPos).normalized;

            var botPosition = currentSlotPos;
            if (_dashTimer > 0)
            {
                // t rises from 0 to 1 as the timer falls. Example: DashDuration 1 with 0.25 left
                // gives t = 0.75, three quarters of the way to the stop point.
                var t = 1f - Mathf.Clamp01(_dashTimer / DashDuration);
                botPosition = Vector3.Lerp(currentSlotPos, opponentSlotPos - (flatDirection * StopDistance), t);
                _dashTimer -= ServerSide.Time.GameTime.DeltaTime;
            }
            else if (_timer > 0 && !_needMove)
            {
                botPosition = opponentSlotPos - (flatDirection * StopDistance);

                if (_delay > 0)
                {
                    _delay -= ServerSide.Time.GameTime.DeltaTime;
                }

                // Once the delay has run out, the bot punches if an opponent is still selectable,
                // resetting the move delay; otherwise it flags a retry.
                if (_delay <= 0)
                {
                    if (SelectOpponent(bot))
                    {
                        _moveDelay = MoveDelay;
                        bot.CurrentUnit.SetAnimatorTrigger("Punch");
                        _isAttacking = true;
                    }
                    else
                    {
                        _needMove = true;
                    }
                }
            }
            else if (_returnTimer > 0)
            {
                var t = 1f - Mathf.Clamp01(_returnTimer / ReturnDuration);
                botPosition = Vector3.Lerp(opponentSlotPos - (flatDirection * StopDistance), currentSlotPos, t);
                _returnTimer -= ServerSide.Time.GameTime.DeltaTime;
            }
            else if (_timer <= 0)
            {
                Exit(bot);
            }
            else if (_needMove)
            {
                // On a successful retry, the dash and return timers are restarted so the whole
                // cycle repeats toward the newly selected opponent.
                if (SelectOpponent(bot))
                {
                    bot.CurrentUnit.IsFiring = true;
                    _needMove = false;
                    _dashTimer = DashDuration;
                    _returnTimer = ReturnDuration;
                }
                else
                {
                    TryMoveToOpponent(bot);
                }
            }

            // The position is written on every tick. Branches without a movement phase of their
            // own, such as exit and retry, put the unit back at its slot.
            bot.CurrentUnit.transform.position = botPosition;
        }

        protected override void SetMeleeAiming(Bot bot, bool active)
        {
            if (active)
            {
                if (_attackPoint == null)
                {
                    return;
                }
                // The aiming zone starts StopDistance short of the target, along the line from
                // _position to the attack point, matching where the dash stops.
                var flatDirection = (_attackPoint.transform.position - _position).normalized;
                bot.CurrentUnit.SetMeleeAiming(_attackPoint.transform.position - (flatDirection * StopDistance), _attackPoint.transform.position, DamageZoneAngle, DamageZoneAdditionalLength);
            }
            else
            {
                bot.CurrentUnit.DisableMeleeAiming();
            }
        }
    }
}
