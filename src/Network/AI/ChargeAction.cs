/*
 * Zero-duration action whose Invoke tells the bot to charge on every tick it runs.
 */
using System;

namespace Network.AI
{
    [Serializable]
    public class ChargeAction : ActionBase
    {
        public override float BeginInvoke(Bot bot)
        {
            return 0f;
        }

        public override void Invoke(Bot bot)
        {
            bot.Charge();
        }
    }
}
