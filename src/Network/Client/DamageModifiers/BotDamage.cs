/*
 * Adjusts damage dealt by bot attackers: it adds the group damage bonus, then applies the bot's
 * action damage modifier. Damage from other owners is left unchanged.
 */
using UnityEngine;

namespace Network.Client.DamageModifiers
{
    public class BotDamage : IDamageModifier
    {
        public void Initialize(Player target, Game game, ServerData.Storage storage) { }

        public void Modify(HpData hpData, Player owner, ref bool shouldHideBlockLabel)
        {
            if (owner is AI.Bot bot)
            {
                //  Add damage from Group
                var damage = (float)hpData.Damage;
                float bonus = bot.CurrentGame.GetGroupDamageBonus(bot);
                // The bonus is a fraction of the base damage. For example, 100 damage with a bonus
                // of 0.2 gives 120, and an ActionDamageModifier of 1.5 then turns that into 180.
                damage += bonus * hpData.Damage;

                damage *= bot.ActionDamageModifier;

                hpData.UpdateDamage(Mathf.RoundToInt(damage));
            }
        }

        public void Dispose() { }
    }
}
