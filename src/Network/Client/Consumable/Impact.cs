/*
 * Base for consumables used in two phases, prepare then shoot, such as grenades. Consume on the
 * server, or ConsumeClient, starts the prepare animation and marks the item active when it is not
 * busy. OnFire ends preparation with the PrepareFinish trigger, after which CompleteAction or Stop
 * calls Shoot. Shoot spends one charge, calls the subclass's OnShoot and starts the cooldown. Stop
 * during preparation plays PrepareBreak instead and may skip the cooldown. Damage is the base
 * damage times the sum of the consumable modifier and a damage-type consumable bonus, times a
 * damage-type skill bonus.
 */
using Assets.Scripts.Common;
using ServerSide;
using UI.Screens.PlayerProfile;
using UnityEngine;

namespace Network.Client.Consumable
{
    public abstract class Impact : BaseConsumable
    {
        readonly float _duration;

        /// <summary>
        /// Impact itself reports None; subclasses override this with their own type.
        /// </summary>
        public override ConsumableType Type { get {return ConsumableType.None;} }

        protected readonly int _damage;

        public abstract string PrepareTrigger { get; }

        /// <summary>
        /// True from BaseConsume until PrepareFinish. While it is true, CompleteAction does nothing
        /// and Stop breaks the preparation instead of shooting.
        /// </summary>
        protected bool _prepare;

        protected abstract ServerData.DamageTypes GetDamageType(ServerData.Storage storage);

        protected abstract void OnShoot(Player player);

        /// <summary>
        /// This overload has no damage, height or radius, and its cooldown is zero.
        /// </summary>
        protected Impact(int id, float duration, int count)
            : base(count, id, 0)
        {
            _duration = duration;
            Reset();
        }

        protected Impact(int id, float cooldown, float duration, int damage, float height, float radius, int count)
            : base(count, id, cooldown)
        {
            _duration = duration;
            _damage = damage;
            Height = height;
            Radius = radius;
            Reset();
        }

        protected bool IsBusy
        {
            get
            {
                // The item is busy when it is already active, cooling down or out of stock; any of
                // these makes BaseConsume do nothing.
                return IsActive || Timer > 0 || Count == 0;
            }
        }

        public float Height { get; set; }

        public float Radius { get; set; }

        public CriticalArea CriticalArea { get; protected set; }

        void BaseConsume(Unit unit)
        {
            if (IsBusy)
            {
                return;
            }

            unit.SetConsumableActive(Type);
            // Triggers left over from an earlier use are cleared so that they cannot break or
            // finish the new preparation at once.
            unit.ResetAnimatorTrigger("PrepareBreak");
            unit.ResetAnimatorTrigger("PrepareFinish");
            unit.SetAnimatorTrigger(PrepareTrigger);

            _prepare = true;
            IsActive = true;
        }

        public override void Consume(Player player, bool autoUsing = false)
        {
            BaseConsume(player.CurrentUnit);
            // This active-state message carries _duration (the aiming time for Grenade), whereas
            // later messages carry Cooldown.
            player.Send(MsgType.SetConsumable, ConsumableData.Create(Id, Type, true, Timer, _duration, Count));
        }

        public override void ConsumeClient(Unit unit, bool autoUsing = false, int count = 0)
        {
            base.ConsumeClient(unit, autoUsing, count);
            BaseConsume(unit);
        }

        public override void UpdateLogic(Player player)
        {
            if (Timer > 0)
            {
                Timer = Mathf.Clamp(Timer - ServerSide.Time.GameTime.DeltaTime, 0, Timer);
            }
        }

        public override void Stop(Player player, bool cooldown)
        {
            // If we are fire when prepare was break by damage (_prepare == true), shoot dose not happen.
            bool shooted = false;
            if (_prepare)
            {
                if (player.Alive)
                {
                    player.CurrentUnit.SetAnimatorTrigger("PrepareBreak");
                }
            }
            else
            {
                Shoot(player);
                shooted = true;
            }

            var skipCooldown = false;
            // skipCooldown changes only if a subscriber invokes the callback before OnNext
            // returns.
            CommandsStreams.Server.OnNext("Game.EventShouldSkipCooldown", Type, new System.Action<bool>(
                (bool value) =>
                {
                    skipCooldown = value;
                }));
            // The cooldown can be skipped only when the preparation was broken, never after a
            // shot.
            if (skipCooldown && !shooted)
            {
                cooldown = false;
            }

            IsActive = false;
            // If Shoot ran, it already set Timer to Cooldown, so a false cooldown flag does not
            // undo that.
            if (cooldown)
            {
                Timer = Cooldown;
            }
            player.Send(MsgType.SetConsumable, ConsumableData.Create(Id, Type, false, Timer, Cooldown, Count));
            player.CurrentUnit.SetConsumableActive(ConsumableType.None);
        }

        public override bool OnFire(Player player)
        {
            if (IsActive)
            {
                PrepareFinish(player);
            }
            // Returns true while the item is active, including when preparation had already
            // finished.
            return IsActive;
        }

        protected virtual bool PrepareFinish(Player player)
        {
            if (_prepare)
            {
                player.CurrentUnit.SetAnimatorTrigger("PrepareFinish");
                _prepare = false;
                return true;
            }
            return false;
        }

        public override void CompleteAction(Player player)
        {
            if (!_prepare)
            {
                Shoot(player);
            }
        }

        void Shoot(Player player)
        {
            // This guard prevents a double shot. After CompleteAction shoots, IsActive is false,
            // so a later Stop calls Shoot again but returns here.
            if (!IsActive)
            {
                return;
            }

            // Calls BaseConsumable.Consume to spend a charge and record statistics, not
            // Impact.Consume, which would restart preparation.
            base.Consume(player, false);
            OnShoot(player);
            Timer = Cooldown;
            player.Send(MsgType.SetConsumable, ConsumableData.Create(Id, Type, false, Timer, Cooldown, Count));
            IsActive = false;
        }

        public override float GetImpactAmount(Player player, int? damage = null)
        {
            var baseDamage = damage ?? _damage;
            var damageType = GetDamageType(player.CurrentGame.Server.GetStorage());
            var damageBonus = GetBonusForDamageType(player, damageType);
            var consDamageScaleModifier = GetConsumableBonusForDamageType(player, damageType);
            var consModifier = player.ConsumablesDamageModifier;

            return CalcImpact(baseDamage, damageBonus, consDamageScaleModifier, consModifier);
        }

        public override float GetImpactAmount(UserInfo userInfo, int? damage = null)
        {
            var baseDamage = damage ?? _damage;
            var damageType = GetDamageType(ServerData.Storage.GetStorage());
            var damageBonus = GetBonusForDamageType(userInfo, damageType);
            var consDamageScaleModifier = GetConsumableBonusForDamageType(userInfo, damageType);
            // Here the consumable scale is read as a percentage; for example, 120 becomes 1.2.
            var consModifier = userInfo.ConsumablesDamageScale.CurrentValue / 100f;

            return CalcImpact(baseDamage, damageBonus, consDamageScaleModifier, consModifier);
        }

        private static float CalcImpact(float baseDamage, float damageBonus, float damageConsBonus, float consModifier)
        {
            // Example: base 100, consModifier 1.0, consumable bonus 0.2 and damage bonus 1.5 give
            // 100 × 1.2 × 1.5 = 180.
            return baseDamage * (consModifier + damageConsBonus) * damageBonus;
        }

        public virtual float GetEnemyTimer()
        {
            return 0;
        }

        public static float GetBonusForDamageType(ISkillContainer skillContainer, ServerData.DamageTypes damageType)
        {
            var result = 1f;
            if (damageType != null && damageType.BonusSkill != null)
            {
                var skill = skillContainer.GetTotalSkillValue(damageType.BonusSkill.Code);
                // The skill value is divided by the skill's base value and added to 1. Example: a
                // skill of 50 with a base of 100 gives 1.5.
                result += skill / SkillsUtils.GetBaseValue(damageType.BonusSkill.Code);
            }
            return result;
        }

        static float GetConsumableBonusForDamageType(ISkillContainer skillContainer, ServerData.DamageTypes damageType)
        {
            if (damageType == null || damageType.ConsSkill == null)
            {
                return 0;
            }
            // Without a damage type or consumable skill this returns 0, so only consModifier
            // scales the base damage.
            return skillContainer.GetTotalSkillValue(damageType.ConsSkill.Code) / SkillsUtils.GetBaseValue(damageType.ConsSkill.Code);
        }

        public virtual float GetImpactAmountLong(Player player)
        {
            return 0;
        }

        public override void FireClient(Unit unit, ServerData.Item item, Vector3? target = null, bool isPrepareFinished = false)
        {
            if (isPrepareFinished)
            {
                // On the client only the trigger is played; _prepare stays as BaseConsume left it.
                unit.SetAnimatorTrigger("PrepareFinish");
            }
        }
    }
}
