/*
 * Each Invoke sets the bot's action damage modifier to the configured Modifier.
 */
using System;

namespace Network.AI
{
    [Serializable]
    public class DamageModifyAction : ActionBase
    {
        public float Modifier = 1;

        public override void Invoke(Bot bot)
        {
            bot.ActionDamageModifier = Modifier;
        }
    }
}
