/*
 * Temporarily buffs an ally bot for a configured duration. BeginInvoke saves and overrides the
 * current weapon's delay modifier and the bot's ability damage modifier, sets one blackboard
 * parameter, starts the ability animation and points the bot at the player's aim target. Last,
 * reached through LastInvoke, puts the saved values back and clears the parameter. The blackboard
 * parameter name is resolved to its enum value once, in the constructor.
 */
using System;
using GamePlay.Aiming;
using ServerData;

namespace Network.Client.AllyAbilities
{
    public class EffectsAllyAbility : BaseAllyAbility
    {
        protected readonly Item.Companion.AbilityTypesEffect CompanionInfo;
        
        private float _originalDelayModifier;
        private float _originalDamageModifier;
        /// <summary>
        /// Remembers which weapon received the buff, so RevertValues restores that same weapon.
        /// </summary>
        private GamePlay.WeaponView _buffedWeapon;

        private readonly AI.Blackboard.Parameters _parameter;
        
        public EffectsAllyAbility(Item.Companion companion, System.Action callback)
            : base(callback)
        {
            CompanionInfo = companion.AbilityTypeAsEffect();
            
            // Enum.Parse throws when the name is not a member of Parameters, which makes
            // construction fail.
            _parameter = GetParameter(CompanionInfo.ParameterName);
        }

        public override float BeginInvoke(AI.Bot ally)
        {
            SetValues(ally);
            
            ally.CurrentUnit.SetAnimatorBool(IS_ABILITY_SPECIAL_BOOL, true);
            ally.CurrentUnit.SetAnimatorTrigger(ABILITY_START_TRIGGER);
            
            var target = GamePlay.Aiming.PlayerAimingManager.GetTarget().SafeGetOwner<Unit>();
            // The opponent is changed only when the aim target has a Unit owner. Otherwise the bot
            // keeps its current opponent.
            if (target != null)
            {
                ally.SetOpponentUnsafe(ally.CurrentGame.GetPlayerById(target.Id));
            }

            // The caller receives the configured duration, unlike attacking abilities, which
            // return infinity.
            return CompanionInfo.Duration;
        }

        protected override void Last(AI.Bot ally)
        {
            RevertValues(ally);
            
            ally.CurrentUnit.SetAnimatorBool(IS_ABILITY_SPECIAL_BOOL, false);
        }

        private void SetValues(AI.Bot bot)
        {
            _buffedWeapon = bot.CurrentUnit.CurrentWeapon;
            _originalDelayModifier = _buffedWeapon.DynamicDelay.DelayModifier;
            // The delay modifier is the inverse of the fire-rate multiplier. For example, a
            // FireRateMult of 2 gives a DelayModifier of 0.5.
            bot.CurrentUnit.CurrentWeapon.DynamicDelay.DelayModifier = 1f / CompanionInfo.FireRateMult;

            _originalDamageModifier = bot.AbilityDamageModifier;
            // The damage modifier is replaced, not multiplied, and the previous value is restored
            // in RevertValues.
            bot.AbilityDamageModifier = CompanionInfo.DamageMult;
            
            bot.Blackboard.SetValue(_parameter, CompanionInfo.ParameterValue);
        }

        private void RevertValues(AI.Bot bot)
        {
            // Restores the weapon that was buffed, even if the bot changed weapon during the buff.
            _buffedWeapon.DynamicDelay.DelayModifier = _originalDelayModifier;
            
            bot.AbilityDamageModifier = _originalDamageModifier;
            
            // The parameter is reset to 0, not to the value it had before the buff.
            bot.Blackboard.SetValue(_parameter, 0);
        }

        private static AI.Blackboard.Parameters GetParameter(string parameterName)
        {
            return (AI.Blackboard.Parameters)Enum.Parse(typeof(AI.Blackboard.Parameters), parameterName);
        }
    }
}
