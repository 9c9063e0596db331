/*
 * Makes the bot sit. The action is available only when the bot can sit, ends its duration at once,
 * and calls Down on every Invoke.
 */
using System;
using UnityEngine;

namespace Network.AI
{
    [Serializable]
    public class DownAction : ActionBase
    {
        public override bool IsAvailable(Bot bot)
        {
            return base.IsAvailable(bot) && bot.CanSit;
        }

        public override float BeginInvoke(Bot bot)
        {
            return 0f;
        }

        public override void Invoke(Bot bot)
        {
            bot.Down();
        }
    }
}
