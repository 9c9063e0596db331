/*
 * Picks the consumable a bot would use and adds type-specific availability checks to the base
 * consumable action.
 */
using System;
using JetBrains.Annotations;
using Network.Client.Consumable;
using Network.Client.PsiPower;
using UnityEngine;
using Utils = Assets.Scripts.Common.Utils;

namespace Network.AI
{
    [Serializable]
    public class UseConsumableAction : UseConsumableActionBase
    {
        public ConsumableType Type;
        [Range(0f, 1f)]
        public float HealthThreshold = 0.80f;

        protected override BaseConsumable GetConsumable(Bot bot)
        {
            if (Type == ConsumableType.PsiPower && bot.PsiPower > 0)
            {
                return PsiPowerHelper.GetPsiPower(bot.SortedPsiPowers, bot.PsiPower);
            }

            // A PsiPower Type with no psi points falls through to the wrapper list like any other
            // type.
            return bot.ConsumableWrappers.Find(item => item.Type == Type).SelectedConsumable;
        }

        public override bool IsAvailable(Bot bot)
        {
            var consumable = GetConsumable(bot);
            // The checks use the type of the consumable actually found, not the configured Type.
            return base.IsAvailable(bot) 
                && CanUseFirstAidKit(bot, consumable.Type) 
                && CanUsePsiPower(bot, consumable.Type);
        }

        private bool CanUseFirstAidKit(Bot bot, ConsumableType type)
        {
            // A first aid kit is allowed only below the threshold: at 0.80, health 0.75 passes and
            // 0.85 does not.
            return type != ConsumableType.FirstAidKit || bot.NormalizedHealth < HealthThreshold;
        }

        private bool CanUsePsiPower(Bot bot, ConsumableType type)
        {
            return type != ConsumableType.PsiPower || bot.PsiPower > 0;
        }
    }

    [AddComponentMenu("AI/Use Consumable Action")]
    public class UseConsumableActionDescription : ActionDescription
    {
        public UseConsumableAction Description;

        public override ActionBase GetAction()
        {
            return Description;
        }
    }
}
