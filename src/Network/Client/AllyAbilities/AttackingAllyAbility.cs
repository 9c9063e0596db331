/*
 * Runs a timed series of attacks for an ally bot and ends the ability itself once the attacks are
 * done. BeginInvoke resets the counters, raises the ability animator flags and returns infinity,
 * so the ability lasts until bot.StopAbility is called. Invoke runs each frame: it keeps aiming at
 * the stored target and calls Attack whenever the interval timer has run out, until AttacksCounter
 * reaches zero. When the animator event named by AnimatorEvent arrives after the last attack has
 * started, an exit timer of ExitTime begins, and the ability stops once that timer runs out. Each
 * Attack refreshes the target id, chest position and transform from the player's current aim
 * target, and subclasses read them.
 */
using Assets.Scripts.Common;
using GamePlay.Aiming;
using ResourceManagment;
using ServerData;
using ServerSide.Time;
using UI.Screens.Common;
using UnityEngine;

namespace Network.Client.AllyAbilities
{
    public abstract partial class AttackingAllyAbility : BaseAllyAbility
    {
        protected readonly Item.Companion Companion;
        protected string TargetUnitId;
        protected Transform TargetTransform;
        /// <summary>
        /// Counts the attacks still to start. BeginInvoke resets it to AttacksNumber, and Invoke
        /// decrements it before each Attack.
        /// </summary>
        protected int AttacksCounter = 1;
        private float _timer;
        private float _exitTimer;

        protected AttackingAllyAbility(object context, Item.Companion companion, AI.Bot bot, System.Action callback)
            : base(callback)
        {
            // A context that yields no Unit leaves the target unset, because UpdateTarget returns
            // early on null.
            var unit = context.GetFromContext<Unit>();
            UpdateTarget(unit, bot);
            Companion = companion;
        }

        protected virtual string AnimatorEvent => string.Empty;

        protected virtual int AttacksNumber => 1;
        protected virtual float AttacksInterval => 0f;
        protected virtual float ExitTime => 0f;

        protected bool HasTarget => !string.IsNullOrEmpty(TargetUnitId);

        protected void UpdateTarget(Unit unit, AI.Bot bot)
        {
            if (unit == null)
            {
                return;
            }

            TargetUnitId = unit.Id;
            // The chest position is a snapshot taken now. The transform is kept so that later
            // reads follow the unit as it moves.
            TargetChestPosition = unit.Chest.position;
            TargetTransform = unit.transform;

            if (bot != null)
            {
                bot.SetOpponent(bot.CurrentGame.GetPlayerById(unit.Id), true);
            }
        }

        public override float BeginInvoke(AI.Bot bot)
        {
            AttacksCounter = AttacksNumber;
            _timer = 0f;
            _exitTimer = 0f;

            bot.Up();
            bot.CurrentUnit.SetAnimatorBool(IS_ABILITY_SPECIAL_BOOL, true);
            bot.CurrentUnit.SetAnimatorTrigger(ABILITY_START_TRIGGER);
            
            // Infinity means no fixed duration. The end comes from StopIfTimeToExit.
            return float.PositiveInfinity;
        }

        public override void Invoke(AI.Bot bot)
        {
            base.Invoke(bot);
            
            if (TargetTransform != null)
            {
                bot.AimAtOpponent(TargetTransform);
            }
            
            if (AttacksCounter > 0)
            {
                // Adding the interval rather than assigning it keeps any overshoot. For example,
                // with an interval of 0.5 the first frame attacks at once and sets the timer to
                // 0.5, and the next attack fires on the frame where the timer drops to 0 or below.
                if (_timer <= 0f)
                {
                    _timer += AttacksInterval;
                    AttacksCounter--;
                    
                    Attack(bot);
                }

                _timer -= GameTime.DeltaTime;
            }

            // The exit timer is only positive after OnAnimatorEvent has set it, so the ability is
            // not stopped while attacks are still pending.
            if (_exitTimer > 0f)
            {
                _exitTimer -= GameTime.DeltaTime;

                StopIfTimeToExit(bot);
            }
        }

        protected virtual void Attack(AI.Bot bot)
        {
            var unit = PlayerAimingManager.GetTarget().SafeGetOwner<Unit>();
            
            UpdateTarget(unit, bot);
        }

        public override void OnAnimatorEvent(AI.Bot bot, string name)
        {
            // Events fired by earlier attacks are ignored. With an ExitTime of 0, the
            // StopIfTimeToExit call below stops the ability right away.
            if (name == AnimatorEvent && AttacksCounter == 0)
            {
                _exitTimer = ExitTime;
                
                StopIfTimeToExit(bot);
            }
        }

        private void StopIfTimeToExit(AI.Bot bot)
        {
            if (_exitTimer <= 0f)
            {
                bot.StopAbility();
            }
        }

        protected override void Last(AI.Bot ally)
        {
            ally.CurrentUnit.SetAnimatorBool(IS_ABILITY_SPECIAL_BOOL, false);
        }
    }
}
