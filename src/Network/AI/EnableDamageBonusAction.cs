/*
 * Zero-duration action that, at start, sets the bot's damage bonus and whether that bonus also
 * affects mechs.
 */
using System;

namespace Network.AI
{
    [Serializable]
    public class EnableDamageBonusAction : ActionBase
    {
        public float DamageBonus = 0.5f;
        public bool AffectMechs;

        public override float BeginInvoke(Bot bot)
        {
            bot.AffectMechs = AffectMechs;
            bot.DamageBonus = DamageBonus;
            return 0f;
        }
    }
}
